/*
 * Holds immutable placement settings for a guide card: whether it anchors to the editor area,
 * which side it aligns to, and its margins in reference-DPI pixels.
 */
namespace Elsa.Forms.Guide;

public sealed class GuidePlacement
{
    public GuidePlacement(bool anchorToEditorArea,
        bool leftAligned,
        double marginHorizontalPx,
        double marginBottomPx)
    {
        AnchorToEditorArea = anchorToEditorArea;
        LeftAligned = leftAligned;
        MarginHorizontalPx = marginHorizontalPx;
        MarginBottomPx = marginBottomPx;
    }

    public bool AnchorToEditorArea { get; }
    public bool LeftAligned { get; }
    public double MarginHorizontalPx { get; }
    public double MarginBottomPx { get; }

    /// <summary>
    /// Each preset builds a new instance; this one is right-aligned to the window frame with 26 px
    /// margins.
    /// </summary>
    public static GuidePlacement ProofAssist
    {
        get
        {
            return new GuidePlacement(false, false, 26, 26);
        }
    }

    /// <summary>
    /// Left-aligned inside the editor area, 23 px from the side and 8 px from the bottom.
    /// </summary>
    public static GuidePlacement TeamInvitation
    {
        get
        {
            return new GuidePlacement(true, true, 23, 8);
        }
    }
}
