using System.Drawing;
using System.Runtime.InteropServices;
using Elsa.Extensions;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using Timer = System.Windows.Forms.Timer;
using Window = Microsoft.Office.Interop.Word.Window;
using WordRange = Microsoft.Office.Interop.Word.Range;

namespace Elsa.Services;

/// <summary>
/// Watches one Word window for scrolling, resizing and moving: every PollIntervalMilliseconds it
/// reads the editing pane's screen bounds and the offsets at its top-left and bottom-right
/// corners, and publishes them to the view port service when they changed. The timer runs on the
/// thread that creates this service (Word's), so Word is read there.
/// </summary>
public class ViewPortDetectorService : IDisposable
{
    private const int PollIntervalMilliseconds = 100;

    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(ViewPortDetectorService));
    private readonly Window _window;
    private readonly ViewPortService _viewPortService;
    private readonly Timer _timer;
    private bool _disposed;

    public ViewPortDetectorService(Window window, ViewPortService viewPortService)
    {
        _window = window;
        _viewPortService = viewPortService;
        _timer = new Timer { Interval = PollIntervalMilliseconds };
        _timer.Tick += (_, _) => Detect();
        _timer.Start();
    }

    /// <summary>
    /// Reads the window once and publishes a changed view port. A window Word no longer serves
    /// (closing) publishes nothing.
    /// </summary>
    public void Detect()
    {
        if (_disposed)
        {
            return;
        }

        try
        {
            var editor = _window.GetEditorHandle();
            if (editor == IntPtr.Zero || !Win32.GetWindowRect(editor, out var rect))
            {
                return;
            }

            var bounds = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
            var first = _window.RangeFromPoint(bounds.Left, bounds.Top) as WordRange;
            var last = _window.RangeFromPoint(bounds.Right - 1, bounds.Bottom - 1) as WordRange;
            var start = first?.Start ?? 0;
            var end = last?.End ?? _window.Document.Content.End;
            var viewPort = new ViewPort(bounds, new OffsetRange(start, Math.Max(start, end)));

            if (viewPort != _viewPortService.ViewPortSubject.Value)
            {
                _viewPortService.ViewPortSubject.OnNext(viewPort);
            }
        }
        catch (COMException e)
        {
            _logger.LogDebug(e, "The window's view port could not be read");
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            // Without user32 (not Windows) the editing pane cannot be found: polling stops.
            _logger.LogWarning(e, "The editing pane cannot be found on this platform; the view port is not watched");
            _timer.Stop();
        }
    }

    public void Dispose()
    {
        _disposed = true;
        _timer.Stop();
        _timer.Dispose();
    }
}
