using System.Windows;

namespace Elsa.Popover;

/// <summary>
/// A popover of one fixed size, whatever its window.
/// </summary>
public class FixedSizeOptions : ISizeOptions
{
    /// <summary>
    /// The size of a popover whose parameters give no size options.
    /// </summary>
    public static readonly FixedSizeOptions Default = new(320, 140);

    public FixedSizeOptions(double width, double height)
    {
        DefaultWidth = width;
        DefaultHeight = height;
    }

    public double MinWidth => DefaultWidth;

    public double MinHeight => DefaultHeight;

    public double DefaultWidth { get; }

    public double DefaultHeight { get; }

    public Size CalculateSize(Window window) => new(DefaultWidth, DefaultHeight);
}
