using System.Drawing;
using System.Drawing.Drawing2D;

namespace Elsa.Extensions;

/// <summary>
/// Drawing helpers for the overlay.
/// </summary>
public static class GraphicsExtensions
{
    /// <summary>
    /// Fills the rectangle at (left, top) of the given size with color, its corners rounded by
    /// arcs cornerWidth wide. A cornerWidth of zero or less fills a plain rectangle.
    /// </summary>
    public static void RoundedRectangleOverlay(this Graphics graphics, Color color, int left, int top, int width,
        int height, int cornerWidth)
    {
        using var brush = new SolidBrush(color);

        if (cornerWidth <= 0)
        {
            graphics.FillRectangle(brush, left, top, width, height);
            return;
        }

        // The arc cannot be wider or taller than the rectangle itself.
        var arcWidth = Math.Min(cornerWidth, Math.Min(width, height));

        using var path = new GraphicsPath();
        path.AddArc(left, top, arcWidth, arcWidth, 180, 90);
        path.AddArc(left + width - arcWidth, top, arcWidth, arcWidth, 270, 90);
        path.AddArc(left + width - arcWidth, top + height - arcWidth, arcWidth, arcWidth, 0, 90);
        path.AddArc(left, top + height - arcWidth, arcWidth, arcWidth, 90, 90);
        path.CloseFigure();

        var previousMode = graphics.SmoothingMode;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.FillPath(brush, path);
        graphics.SmoothingMode = previousMode;
    }
}
