using System.Windows;
using Range = Microsoft.Office.Interop.Word.Range;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Popover;

/// <summary>
/// Anchors a popover to a span of the document: it opens above (or to the right of) the span's
/// first line, as Word places the span in the window.
/// </summary>
public class SingleRangePopoverPlacement : PopoverAnchor
{
    public SingleRangePopoverPlacement(Range range, PopoverPlacement? placement)
    {
        Range = range;
        Placement = placement ?? PopoverPlacement.Above;
    }

    public Range Range { get; }

    public PopoverPlacement Placement { get; }

    /// <summary>
    /// Word gives the span's bounds in screen pixels; they are turned into WPF units by the DPI
    /// factor. Null when Word cannot place the span (scrolled away, or the window is closing).
    /// </summary>
    public PopoverAnchorPoint? getPoint(Window window, double dpiFactor, int systemDpi)
    {
        try
        {
            window.GetPoint(out var left, out var top, out var width, out var height, Range);
            var factor = dpiFactor > 0 ? dpiFactor : 1;
            var x = Placement == PopoverPlacement.Right ? left + width : left;
            return new PopoverAnchorPoint(x / factor, top / factor, Placement);
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            return null;
        }
    }
}

/// <summary>
/// A popover the caret opened by resting on a decorated span; the popover manager keeps one such
/// popover at a time and replaces it by the next.
/// </summary>
public class AutoPopoverEventArg : SingleRangePopoverPlacement
{
    public AutoPopoverEventArg(Range range) : base(range, PopoverPlacement.Above)
    {
    }
}

/// <summary>
/// Anchors a popover at a point already in WPF units (for example the window of the popover whose
/// link opened it).
/// </summary>
public class PointPopoverAnchor : PopoverAnchor
{
    private readonly Point _point;
    private readonly PopoverPlacement _placement;

    public PointPopoverAnchor(Point point, PopoverPlacement placement)
    {
        _point = point;
        _placement = placement;
    }

    public PopoverAnchorPoint? getPoint(Window window, double dpiFactor, int systemDpi) =>
        new PopoverAnchorPoint(_point.X, _point.Y, _placement);
}
