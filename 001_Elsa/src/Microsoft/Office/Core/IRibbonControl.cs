/*
 * Declares a local COM interface for a ribbon control that exposes only the read-only Id and Tag
 * strings, each marshaled as a BSTR.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;

[ComImport]
[Guid("000C0395-0000-0000-C000-000000000046")]
[TypeIdentifier]
public interface IRibbonControl
{
    [DispId(1)]
    string Id
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(3)]
    string Tag
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }
}
