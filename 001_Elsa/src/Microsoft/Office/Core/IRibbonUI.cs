/*
 * Declares a local COM ribbon UI interface that exposes only InvalidateControl, which takes a
 * control ID passed as a BSTR.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Microsoft.Office.Core;

[ComImport]
[Guid("000C03A7-0000-0000-C000-000000000046")]
[TypeIdentifier]
public interface IRibbonUI
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(2)]
    void InvalidateControl([In][MarshalAs(UnmanagedType.BStr)] string ControlID);
}
