using System.Drawing;

namespace Elsa.Overlay;

/// <summary>
/// How one decoration is drawn on the overlay: its style and colour, and for a left border the
/// width of the content area it stands beside.
/// </summary>
public class RenderParam
{
    public RenderParam(OverlayStyle style, Color color)
    {
        Style = style;
        Color = color;
    }

    public OverlayStyle Style { get; }

    /// <summary>
    /// The colour with its alpha, so a highlight can tint the text under it.
    /// </summary>
    public Color Color { get; }

    /// <summary>
    /// The content area width in points; zero when not given.
    /// </summary>
    public float ContentWidth { get; set; }
}
