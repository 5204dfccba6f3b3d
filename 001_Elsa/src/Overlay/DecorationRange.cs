using System.Collections.Generic;
using System.Drawing;
using Elsa.Popover;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Elsa.Overlay;

/// <summary>
/// A span of the document a plugin decorates: the Word range, how it is drawn, and the popover it
/// opens when the caret is put in it.
/// </summary>
public class DecorationRange
{
    /// <param name="range">The decorated Word range.</param>
    /// <param name="popoverParams">The popover of the decoration, null when it has none.</param>
    /// <param name="renderParams">How the range is drawn, in drawing order.</param>
    /// <param name="popoverKey">Names the popover, so the same one is not opened twice.</param>
    /// <param name="autoPopover">
    /// True when the renderer opens the popover itself as the caret enters the range; false when
    /// the plugin opens it on its own.
    /// </param>
    /// <param name="hitRects">Screen rectangles that count as the decoration, null for its range's.</param>
    public DecorationRange(
        Range range,
        IPopoverParams? popoverParams,
        List<RenderParam> renderParams,
        string? popoverKey = null,
        bool autoPopover = true,
        List<Rectangle>? hitRects = null)
    {
        Range = range;
        PopoverParams = popoverParams;
        RenderParams = renderParams;
        PopoverKey = popoverKey;
        AutoPopover = autoPopover;
        HitRects = hitRects;
    }

    public Range Range { get; }

    public IPopoverParams? PopoverParams { get; }

    public List<RenderParam> RenderParams { get; }

    public string? PopoverKey { get; }

    public bool AutoPopover { get; }

    public List<Rectangle>? HitRects { get; }
}
