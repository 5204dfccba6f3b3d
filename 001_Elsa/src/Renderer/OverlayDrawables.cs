using System.Collections.Generic;
using System.Drawing;
using Elsa.Forms.OverlayForm;
using Elsa.Overlay;

namespace Elsa.Renderer;

/// <summary>
/// The shapes that draw one render parameter over a decorated span, in overlay pixels.
/// </summary>
internal static class OverlayDrawables
{
    /// <param name="renderParam">Style and colour.</param>
    /// <param name="bounds">The span's bounds on the overlay.</param>
    /// <param name="paneSize">The overlay's size (the editing pane's).</param>
    /// <param name="dpiFactor">Line widths scale with it.</param>
    public static IEnumerable<IDrawable> Create(RenderParam renderParam, Rectangle bounds, Size paneSize, float dpiFactor)
    {
        // Line width in whole pixels, never below 1: a factor of 1.25 gives 1, 1.75 gives 2, and
        // 0.3 still gives 1.
        var line = Math.Max(1, (int)Math.Round(dpiFactor));
        var color = renderParam.Color;
        // A style not listed here yields no shapes.
        switch (renderParam.Style)
        {
            case OverlayStyle.Highlight:
                // Corners are rounded at four line widths.
                yield return Box(color, bounds.Left, bounds.Top, bounds.Width, bounds.Height, 4 * line);
                break;
            case OverlayStyle.BlockHighlight:
                // Spans the whole pane width from x = 0, whatever the span's horizontal position,
                // with square corners.
                yield return Box(color, 0, bounds.Top, paneSize.Width, bounds.Height, 0);
                break;
            case OverlayStyle.Border:
                foreach (var side in Outline(color, bounds, line))
                    yield return side;
                break;
            case OverlayStyle.DoubleBorder:
                foreach (var side in Outline(color, bounds, line))
                    yield return side;
                // Rectangle is a struct, so this shrinks only the local copy. Each side moves in
                // by 2 line widths, which leaves a one-line gap between the two outlines.
                bounds.Inflate(-2 * line, -2 * line);
                foreach (var side in Outline(color, bounds, line))
                    yield return side;
                break;
            // Dot k sits 2 line widths above the bottom when k is even and 4 when odd. With a line
            // of 1, the dots at x = 0, 2, 4 have tops Bottom-2, Bottom-4, Bottom-2. A zero-width
            // span gives no dots.
            case OverlayStyle.WavyBorder:
                // A wave under the span: dots alternating between two heights.
                for (var x = 0; x < bounds.Width; x += 2 * line)
                    yield return Box(color, bounds.Left + x, bounds.Bottom - (x / (2 * line) % 2 == 0 ? 2 : 4) * line, 2 * line, 2 * line, 0);
                break;
            case OverlayStyle.LeftBorder:
                // Placed 2 line widths from the pane's left edge, not the span's, and 3 line
                // widths wide.
                yield return Box(color, 2 * line, bounds.Top, 3 * line, bounds.Height, 0);
                break;
        }
    }

    /// <summary>
    /// Four strips inside the bounds, each one line thick. They overlap at the corners.
    /// </summary>
    private static IEnumerable<IDrawable> Outline(Color color, Rectangle bounds, int line)
    {
        yield return Box(color, bounds.Left, bounds.Top, bounds.Width, line, 0);
        yield return Box(color, bounds.Left, bounds.Bottom - line, bounds.Width, line, 0);
        yield return Box(color, bounds.Left, bounds.Top, line, bounds.Height, 0);
        yield return Box(color, bounds.Right - line, bounds.Top, line, bounds.Height, 0);
    }

    private static IDrawable Box(Color color, int left, int top, int width, int height, int cornerWidth) =>
        new RoundedRectangleOverlayDrawable { Color = color, Left = left, Top = top, Width = width, Height = height, CornerWidth = cornerWidth };
}
