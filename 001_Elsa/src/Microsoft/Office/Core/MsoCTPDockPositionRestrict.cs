/*
 * Restriction enum matched by TypeIdentifier to the named COM enum; its members take implicit
 * values 0 to 3, so their order matters.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;

[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoCTPDockPositionRestrict")]
public enum MsoCTPDockPositionRestrict
{
    msoCTPDockPositionRestrictNone,
    msoCTPDockPositionRestrictNoChange,
    msoCTPDockPositionRestrictNoHorizontal,
    msoCTPDockPositionRestrictNoVertical
}
