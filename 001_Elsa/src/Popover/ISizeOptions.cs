/*
 * Gives a popover's minimum and default width and height, and computes its size for a given
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Size = System.Windows.Size;
using Point = System.Windows.Point;

namespace Elsa.Popover;

public interface ISizeOptions
{
    double MinWidth { get; }
    double MinHeight { get; }

    double DefaultWidth { get; }
    double DefaultHeight { get; }

    Size CalculateSize(Window window);
}
