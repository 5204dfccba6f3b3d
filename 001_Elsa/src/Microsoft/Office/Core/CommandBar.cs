/*
 * Declares the COM CommandBar interface locally, exposing only Reset, bound by GUID and dispatch
 * ID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;

[ComImport]
[Guid("000C0304-0000-0000-C000-000000000046")]
[TypeIdentifier]
public interface CommandBar : _IMsoOleAccDispObj
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1610874905)]
    void Reset();
}
