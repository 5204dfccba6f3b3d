/*
 * Declares the COM ribbon extensibility interface, whose GetCustomUI takes a ribbon ID and returns
 * a string, both marshaled as BSTRs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;

[ComImport]
[Guid("000C0396-0000-0000-C000-000000000046")]
[TypeIdentifier]
public interface IRibbonExtensibility
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(1)]
    [return: MarshalAs(UnmanagedType.BStr)]
    string GetCustomUI([In][MarshalAs(UnmanagedType.BStr)] string RibbonID);
}
