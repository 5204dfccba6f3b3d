using System.Drawing;
using Elsa.Models;
using R3;

namespace Elsa.Services;

/// <summary>
/// What the overlay of one document window needs to know about the window: the screen bounds of
/// its editing pane and the span of the document shown there, and the DPI factor of its monitor.
/// ViewPortDetectorService and the overlay form feed it; the renderer and the popovers read it.
/// </summary>
public class ViewPortService : IDisposable
{
    /// <summary>
    /// The monitor's DPI over 96 (1.5 at 144 DPI). The overlay form publishes it on WM_DPICHANGED.
    /// </summary>
    public BehaviorSubject<float> DpiFactorSubject { get; } = new(1f);

    /// <summary>
    /// The current view port, null until the window has been read once.
    /// </summary>
    public BehaviorSubject<ViewPort?> ViewPortSubject { get; } = new(null);

    public void Dispose()
    {
        DpiFactorSubject.Dispose();
        ViewPortSubject.Dispose();
    }
}

/// <summary>
/// The editing pane's bounds in screen pixels and the document offsets shown in it.
/// </summary>
public sealed record ViewPort(Rectangle Bounds, OffsetRange VisibleRange);
