/*
 * Six overlay drawing styles, from borders to highlights.
 */
namespace Elsa.Overlay;

public enum OverlayStyle
{
    Border,
    WavyBorder,
    Highlight,
    BlockHighlight,
    DoubleBorder,
    LeftBorder,
}
