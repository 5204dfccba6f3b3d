using System.Drawing;
using System.Drawing.Imaging;
using Elsa.Extensions;
using Xunit;

namespace Elsa.Tests.Overlay;

/// <summary>
/// The overlay's rounded rectangle (RoundedRectangleOverlayDrawable.DrawAsync) painted onto the
/// overlay bitmap.
/// </summary>
public class RoundedRectangleOverlayTests
{
    [Fact]
    public void OverlayRectangle_FillsItsAreaAndLeavesRoundedCornersClear()
    {
        using var bitmap = new Bitmap(40, 30, PixelFormat.Format32bppArgb);
        using var graphics = Graphics.FromImage(bitmap);
        var color = Color.FromArgb(255, 200, 0, 0);

        graphics.RoundedRectangleOverlay(color, 5, 5, 30, 20, 12);
        graphics.Flush();

        Assert.Equal(color.ToArgb(), bitmap.GetPixel(20, 15).ToArgb());
        Assert.Equal(0, bitmap.GetPixel(5, 5).A);
        Assert.Equal(0, bitmap.GetPixel(2, 2).A);
    }
}
