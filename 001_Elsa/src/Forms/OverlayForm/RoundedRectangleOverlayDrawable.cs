/*
 * Draws one rounded rectangle through a Graphics extension, at a position and size set by its
 * properties.
 */
using System.Drawing;
using System.Threading.Tasks;
using Elsa.Extensions;

namespace Elsa.Forms.OverlayForm;

public class RoundedRectangleOverlayDrawable : IDrawable
{
    public Color Color { get; set; }

    public int Left { get; set; } = 0;

    public int Top { get; set; } = 0;

    public int Width { get; set; }

    public int Height { get; set; }

    public int CornerWidth { get; set; } = 0;

    public Ulid Id { get; private set; }

    /// <summary>
    /// Gives the drawable a new Id each time it is initialized.
    /// </summary>
    public Task InitializeAsync()
    {
        Id = Ulid.NewUlid();
        return Task.CompletedTask;
    }

    public Task DrawAsync(Graphics graphics)
    {
        // A zero or negative width or height draws nothing.
        if (Width <= 0 || Height <= 0)
        {
            return Task.CompletedTask;
        }
        graphics.RoundedRectangleOverlay(Color, Left, Top, Width, Height, CornerWidth);
        return Task.CompletedTask;
    }
}
