using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using Elsa.Forms.OverlayForm;
using Xunit;

namespace Elsa.Tests.Overlay;

/// <summary>
/// The overlay's rounded rectangle drawn onto the overlay bitmap.
/// </summary>
public class RoundedRectangleOverlayTests
{
    [Fact]
    public async Task OverlayRectangle_FillsItsAreaAndLeavesRoundedCornersClear()
    {
        // A new 32-bit ARGB bitmap starts with every pixel at alpha 0, and the corner check relies
        // on that.
        using var bitmap = new Bitmap(40, 30, PixelFormat.Format32bppArgb);
        using var graphics = Graphics.FromImage(bitmap);
        var color = Color.FromArgb(255, 200, 0, 0);
        var drawable = new RoundedRectangleOverlayDrawable { Color = color, Left = 5, Top = 5, Width = 30, Height = 20, CornerWidth = 12 };

        await drawable.InitializeAsync();
        await drawable.DrawAsync(graphics);
        graphics.Flush();

        // (20, 15) is the centre of the 30×20 rectangle placed at (5, 5): 5 + 15 and 5 + 10.
        Assert.Equal(color.ToArgb(), bitmap.GetPixel(20, 15).ToArgb());
        // (5, 5) is the rectangle's exact corner, inside the 12-wide rounding, so it stays
        // unpainted.
        Assert.Equal(0, bitmap.GetPixel(5, 5).A);
    }
}
