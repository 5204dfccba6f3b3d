/*
 * Renders a click-through, non-activating layered window over an owner window. Callers pass a view
 * model giving position, size, clip, offset and a list of drawables. Apply moves the window,
 * initializes drawables not yet shown, draws every drawable into an off-screen 32-bit bitmap and
 * pushes it with UpdateLayeredWindow. When Apply calls overlap, a cancellation token and a rising
 * serial let only the newest request update the window or raise LayeredWindowUpdated. One bitmap
 * is cached between frames, and a short timer fades opacity up when the overlay goes from hidden
 * to shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Services;
using Elsa.Windows;
using Timer = System.Windows.Forms.Timer;

namespace Elsa.Forms.OverlayForm;

/// <summary>
/// Holds the state of one overlay frame. OverlayForm keeps the last one passed to Apply and reads
/// it again while drawing.
/// </summary>
public class OverlayFormViewModel
{
    public bool IsShown { get; set; } = false;
    public Point Location { get; set; } = new();
    public Size Size { get; set; } = new();
    public List<IDrawable> Drawables { get; set; } = [];
    public Region? Clip { get; set; }
    public Point RenderOffset { get; set; } = Point.Empty;

    public void UpdateRect((Point location, Size size) rect)
    {
        Location = rect.location;
        Size = rect.size;
    }
};

public class OverlayForm : Form
{
    /// <summary>
    /// These constants set the fade. Steps 1 to 3 give opacities 131, 172 and 213 (90 + 165 ×
    /// step/4, truncated), and step 4 jumps to 255. At 16 ms per tick the fade lasts about 64 ms.
    /// </summary>
    private const int FadeInStepCount = 4;
    private const byte FadeInStartOpacity = 90;
    private const int FadeTimerIntervalMilliseconds = 16;
    private const int WmDpiChanged = 0x02E0;
    private const int WsExLayered = 0x00080000;
    private readonly ViewPortService _viewPortService;
    /// <summary>
    /// Replaced on each Apply, which cancels the token of the request before it.
    /// </summary>
    private CancellationTokenSource? _debouncedDrawingTokenSource;
    /// <summary>
    /// Raised on each Apply. A draw pushes its frame only if its own serial is still the latest.
    /// </summary>
    private int _drawingRequestSerial;
    /// <summary>
    /// Caches at most one bitmap. It is set to null while a bitmap is in use, so overlapping draws
    /// never share one.
    /// </summary>
    private Bitmap? _reusableLayerBitmap;
    /// <summary>
    /// Holds the drawables already initialized, so they are not initialized again. Drawables no
    /// longer in the view model are removed from it.
    /// </summary>
    private readonly HashSet<IDrawable> _displayedDrawables = [];
    private int _fadeStep;
    private Timer? _fadeTimer;
    private byte _fadeOpacity = 255;
    private OverlayFormViewModel? _latestViewModel;
    /// <summary>
    /// Goes false when the overlay is hidden. The change from false to true is what starts the
    /// fade-in.
    /// </summary>
    private bool _isDisplayWindowReady;
    private EventHandler? _layeredWindowUpdated;
    private IContainer? components;

    public OverlayForm(ViewPortService viewPortService)
    {
        Win32.GetThreadDpiAwarenessContext();

        Application.EnableVisualStyles();
        _ = Win32.SetThreadDpiAwarenessContext(Win32.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE) != IntPtr.Zero;

        StartPosition = FormStartPosition.CenterScreen;
        SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

        // Apply the styles set above.
        UpdateStyles();

        ShowInTaskbar = false;
        _viewPortService = viewPortService;
    }

    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams? cp = base.CreateParams;
            cp.ExStyle |= WsExLayered;              // layered window, painted through UpdateLayeredWindow
            cp.ExStyle |= Win32.WS_EX_TRANSPARENT;  // let all mouse messages pass through it
            cp.ExStyle |= Win32.WS_EX_NOACTIVATE;   // do not focus the window when it appears     
            return cp;
        }
    }

    /// <summary>
    /// Adds and removes handlers with a compare-exchange loop. A concurrent change to the field
    /// makes the loop retry, so no handler is lost.
    /// </summary>
    public event EventHandler LayeredWindowUpdated
    {
        add
        {
            EventHandler? layeredWindowUpdated = _layeredWindowUpdated;
            EventHandler? comparand;
            do
            {
                comparand = layeredWindowUpdated;
                EventHandler source = (EventHandler)Delegate.Combine(comparand, value);
                layeredWindowUpdated = Interlocked.CompareExchange(ref _layeredWindowUpdated, source, comparand);
            }
            while (layeredWindowUpdated != comparand);
        }
        remove
        {
            EventHandler? layeredWindowUpdated = _layeredWindowUpdated;
            EventHandler? comparand;
            do
            {
                comparand = layeredWindowUpdated;
                EventHandler source = (EventHandler)Delegate.Remove(comparand, value);
                layeredWindowUpdated = Interlocked.CompareExchange(ref _layeredWindowUpdated, source, comparand);
            }
            while (layeredWindowUpdated != comparand);
        }
    }

    /// <summary>
    /// For WM_DPICHANGED, this takes the high word of WParam as the DPI and publishes it as a scale
    /// factor, for example 144 / 96 = 1.5. It then still passes the message on to the base handler.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        switch (m.Msg)
        {
            case WmDpiChanged:
                {
                    float dpiX = m.WParam.ToInt32() >> 16;
                    _ = m.WParam.ToInt32() & 0xFFFF;
                    _viewPortService.DpiFactorSubject.OnNext((int)dpiX / 96f);
                    break;
                }
        }
        base.WndProc(ref m);
    }

    /// <summary>
    /// Passes the handle to Form.Show as the owner, so the overlay is shown as an owned window of
    /// that handle.
    /// </summary>
    public void Show(int wordWindowHwnd)
    {
        base.Show(new WordWindowHandle(new IntPtr(wordWindowHwnd)));
    }

    /// <summary>
    /// Pass keepPreviousFrameWhileDrawing as true to keep the old pixels on screen until the new
    /// frame is pushed. Otherwise the window is blanked first.
    /// </summary>
    public async Task Apply(OverlayFormViewModel vm, bool keepPreviousFrameWhileDrawing = false)
    {
        // The serial is taken before any await. A later call that raises it makes this call's draw
        // and Refresh be skipped.
        int drawingRequestSerial = Interlocked.Increment(ref _drawingRequestSerial);

        _debouncedDrawingTokenSource?.Cancel();
        _debouncedDrawingTokenSource?.Dispose();
        _debouncedDrawingTokenSource = new CancellationTokenSource();
        CancellationToken cancellationToken = _debouncedDrawingTokenSource.Token;

        _latestViewModel = vm;
        // A hidden overlay is moved far off-screen with zero size instead of being hidden. Its
        // drawables and cached bitmap stay as they are.
        if (!_latestViewModel.IsShown)
        {
            StopFadeAnimation();
            _isDisplayWindowReady = false;
            Location = new Point(-10000, -10000);
            Size = new Size(0, 0);
            return;
        }

        if (!_isDisplayWindowReady)
        {
            BeginFadeInAnimation();
        }
        _isDisplayWindowReady = true;

        if (!keepPreviousFrameWhileDrawing)
        {
            ClearBitmap();
        }
        Location = _latestViewModel.Location;
        Size = _latestViewModel.Size;
        await ApplyAsync(drawingRequestSerial, cancellationToken);

        // Refreshes only when no newer Apply has started while this one was awaiting.
        if (!cancellationToken.IsCancellationRequested &&
            drawingRequestSerial == Volatile.Read(ref _drawingRequestSerial))
        {
            Refresh();
        }
    }

    private void BeginFadeInAnimation()
    {
        StopFadeAnimation();
        _fadeStep = 0;
        _fadeOpacity = FadeInStartOpacity;

        _fadeTimer = new Timer
        {
            Interval = FadeTimerIntervalMilliseconds
        };
        _fadeTimer.Tick += OnFadeTimerTick;
        _fadeTimer.Start();
    }

    /// <summary>
    /// Each tick raises the opacity and repaints the cached frame. The fade ends at full opacity on
    /// the last step, or at once if the overlay was hidden or disposed.
    /// </summary>
    private void OnFadeTimerTick(object? sender, EventArgs eventArgs)
    {
        _fadeStep++;
        if (_fadeStep >= FadeInStepCount || !_isDisplayWindowReady || IsDisposed)
        {
            _fadeOpacity = byte.MaxValue;
            StopFadeAnimation();
            Repaint();
            return;
        }

        double progress = _fadeStep / (double)FadeInStepCount;
        _fadeOpacity = (byte)(FadeInStartOpacity + ((byte.MaxValue - FadeInStartOpacity) * progress));
        Repaint();
    }

    private void StopFadeAnimation()
    {
        if (_fadeTimer is null)
        {
            return;
        }

        _fadeTimer.Stop();
        _fadeTimer.Tick -= OnFadeTimerTick;
        _fadeTimer.Dispose();
        _fadeTimer = null;
    }

    /// <summary>
    /// Repaints the cached frame with the current fade opacity and never draws anew. If nothing is
    /// cached or the size has changed, the tick leaves the window as it is.
    /// </summary>
    private void Repaint()
    {
        Bitmap? bitmap = ReuseReusableBitmap();
        if (bitmap == null)
        {
            return;
        }

        try
        {
            UpdateLayeredWindowFromBitmap(bitmap, _fadeOpacity);
        }
        finally
        {
            ReturnReusableBitmap(bitmap);
        }
    }

    /// <summary>
    /// Takes the cached bitmap out of the cache. If the cache is empty or the size differs, it
    /// allocates a new one at the window size. It returns null for a zero or negative size.
    /// </summary>
    private Bitmap? TakeReusableBitmap()
    {
        int width = Width;
        int height = Height;
        if (width <= 0 || height <= 0)
        {
            return null;
        }

        Bitmap? bitmap = _reusableLayerBitmap;
        _reusableLayerBitmap = null;

        if (bitmap is not null && bitmap.Width == width && bitmap.Height == height)
        {
            return bitmap;
        }

        bitmap?.Dispose();
        return new Bitmap(width, height, PixelFormat.Format32bppArgb);
    }

    /// <summary>
    /// Unlike TakeReusableBitmap, this never allocates. A cached bitmap of the wrong size is
    /// disposed and null is returned.
    /// </summary>
    private Bitmap? ReuseReusableBitmap()
    {
        Bitmap? bitmap = _reusableLayerBitmap;
        if (bitmap is null)
        {
            return null;
        }

        _reusableLayerBitmap = null;
        if (bitmap.Width == Width && bitmap.Height == Height)
        {
            return bitmap;
        }

        bitmap.Dispose();
        return null;
    }

    /// <summary>
    /// Puts a bitmap back into an empty cache. It disposes the bitmap instead if the form is
    /// disposed or another draw has already refilled the slot.
    /// </summary>
    private void ReturnReusableBitmap(Bitmap bitmap)
    {
        if (IsDisposed)
        {
            bitmap.Dispose();
            return;
        }

        if (_reusableLayerBitmap is null)
        {
            _reusableLayerBitmap = bitmap;
            return;
        }

        bitmap.Dispose();
    }

    /// <summary>
    /// Works in order: removes stale drawables, initializes new ones, checks for staleness, sets
    /// clip and offset, draws all drawables, checks again, then pushes the frame. The bitmap is
    /// returned to the cache on every path.
    /// </summary>
    private async Task ApplyAsync(int drawingRequestSerial, CancellationToken cancellationToken)
    {
        if (_latestViewModel == null)
        {
            return;
        }

        Bitmap? bitmap = TakeReusableBitmap();
        if (bitmap == null)
        {
            return;
        }

        try
        {
            using Graphics? graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.FromArgb(0));

            HashSet<IDrawable> latestDrawablesSet = new(_latestViewModel.Drawables);
            List<IDrawable> removedDrawables = [];
            foreach (IDrawable? drawable in _displayedDrawables)
            {
                if (!latestDrawablesSet.Contains(drawable))
                {
                    removedDrawables.Add(drawable);
                }
            }

            foreach (IDrawable drawable in removedDrawables)
            {
                _ = _displayedDrawables.Remove(drawable);
                // Removes a WebView capture's control from the form before disposing the drawable,
                // so no disposed control stays among the form's children.
                if (drawable is WebViewCaptureDrawable webViewCaptureDrawable)
                {
                    if (this.Controls.Contains(webViewCaptureDrawable.WebView))
                    {
                        this.Controls.Remove(webViewCaptureDrawable.WebView);
                    }
                    webViewCaptureDrawable.Dispose();
                }
            }

            foreach (IDrawable drawable in _latestViewModel.Drawables)
            {
                if (drawable is null)
                {
                    continue;
                }

                cancellationToken.ThrowIfCancellationRequested();

                if (_displayedDrawables.Contains(drawable))
                {
                    continue;
                }

                // Only a cancellation of this request's own token ends the draw. Any other failure
                // skips the drawable without marking it displayed, so the next Apply tries to
                // initialize it again.
                try
                {
                    await drawable.InitializeAsync();
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception)
                {
                    continue;
                }
                _ = _displayedDrawables.Add(drawable);

                // A WebView capture's control is added as a child of the form once it has been
                // initialized.
                if (drawable is WebViewCaptureDrawable webViewCaptureDrawable && !this.Controls.Contains(webViewCaptureDrawable.WebView))
                {
                    this.Controls.Add(webViewCaptureDrawable.WebView);
                }
            }

            // Checks after the awaited initializations. A newer Apply may have begun meanwhile,
            // and a stale request stops before drawing.
            if (cancellationToken.IsCancellationRequested ||
                drawingRequestSerial != Volatile.Read(ref _drawingRequestSerial))
            {
                return;
            }

            // When the DEVMODE environment variable is "1", the background and the clip region are
            // tinted so they can be seen.
            if (Environment.GetEnvironmentVariable("DEVMODE") == "1")
            {
                graphics.Clear(Color.FromArgb(40, 0x80, 0x80, 0));
                using SolidBrush? fillBrush = new(Color.FromArgb(40, 0, 0x80, 0x80));
                graphics.FillRegion(fillBrush, _latestViewModel.Clip);
            }

            if (_latestViewModel.Clip != null)
            {
                graphics.Clip = _latestViewModel.Clip;
            }

            // The clip is set before the translation, so it keeps its place in the bitmap while
            // the drawings move by RenderOffset.
            if (_latestViewModel.RenderOffset != Point.Empty)
            {
                graphics.TranslateTransform(_latestViewModel.RenderOffset.X, _latestViewModel.RenderOffset.Y);
            }

            // Draws every drawable each time, including ones shown before, because the bitmap was
            // cleared. A drawable that throws is skipped.
            foreach (IDrawable drawable in _latestViewModel.Drawables)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    await drawable.DrawAsync(graphics);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception)
                {
                    continue;
                }
            }

            if (cancellationToken.IsCancellationRequested ||
                drawingRequestSerial != Volatile.Read(ref _drawingRequestSerial))
            {
                return;
            }

            // The event is raised only when the window really took the new frame and this request
            // is still the newest.
            bool didUpdateWindow = UpdateLayeredWindowFromBitmap(bitmap, _fadeOpacity);
            if (didUpdateWindow &&
                _latestViewModel.IsShown &&
                !cancellationToken.IsCancellationRequested &&
                drawingRequestSerial == Volatile.Read(ref _drawingRequestSerial))
            {
                _layeredWindowUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
        finally
        {
            ReturnReusableBitmap(bitmap);
        }
    }

    /// <summary>
    /// Blanks the window during shutdown. It does nothing without a handle, and any error is
    /// swallowed.
    /// </summary>
    public void ClearForDispose()
    {
        try
        {
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }

            ClearBitmap();
        }
        catch (Exception)
        {
            // Ignore cleanup failures during shutdown.
        }
    }

    /// <summary>
    /// Pushes a fully transparent frame at full constant alpha, so the window shows nothing
    /// whatever the fade opacity.
    /// </summary>
    private void ClearBitmap()
    {
        Bitmap? bitmap = TakeReusableBitmap();
        if (bitmap == null)
        {
            return;
        }

        try
        {
            using Graphics graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Color.FromArgb(0));

            _ = UpdateLayeredWindowFromBitmap(bitmap, byte.MaxValue);
        }
        finally
        {
            ReturnReusableBitmap(bitmap);
        }
    }

    /// <summary>
    /// Copies the bitmap into a memory DC and calls UpdateLayeredWindow with per-pixel alpha
    /// (AlphaFormat 1, flag 2). SourceConstantAlpha scales every pixel, so a fade value of 131
    /// shows about 51% of the frame. It returns whether the call succeeded.
    /// </summary>
    private bool UpdateLayeredWindowFromBitmap(Bitmap image, byte sourceConstantAlpha)
    {
        nint screenDc = IntPtr.Zero;
        nint memDc = IntPtr.Zero;
        nint hBitmap = IntPtr.Zero;
        nint hOldBitmap = IntPtr.Zero;

        try
        {
            screenDc = Win32.GetDC(IntPtr.Zero);
            memDc = Win32.CreateCompatibleDC(screenDc);
            hBitmap = image.GetHbitmap(Color.FromArgb(0));
            hOldBitmap = Win32.SelectObject(memDc, hBitmap);

            Size size = new(Width, Height);
            Point pointSource = new(0, 0);
            Point topPos = new(Left, Top);
            Win32.BLENDFUNCTION blend = new()
            {
                BlendOp = 0,
                BlendFlags = 0,
                SourceConstantAlpha = sourceConstantAlpha,
                AlphaFormat = 1
            };
            return Win32.UpdateLayeredWindow(
                Handle,
                screenDc,
                ref topPos,
                ref size,
                memDc,
                ref pointSource,
                0,
                ref blend,
                2);
        }
        finally
        {
            // The old bitmap is selected back into the DC before the new one is deleted, because a
            // bitmap still selected into a DC cannot be deleted.
            if (hBitmap != IntPtr.Zero)
            {
                _ = Win32.SelectObject(memDc, hOldBitmap);
                _ = Win32.DeleteObject(hBitmap);
            }

            if (memDc != IntPtr.Zero)
            {
                _ = Win32.DeleteDC(memDc);
            }

            if (screenDc != IntPtr.Zero)
            {
                _ = Win32.ReleaseDC(IntPtr.Zero, screenDc);
            }
        }
    }

    /// <summary>
    /// Stops the fade timer so no tick runs on a disposed form, and frees the cached bitmap.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            StopFadeAnimation();
            components?.Dispose();
            _reusableLayerBitmap?.Dispose();
            _reusableLayerBitmap = null;
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        components = new Container();
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(800, 450);
        Text = asu.cfx.NU();
    }

    #endregion
}
