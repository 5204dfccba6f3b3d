/*
 * Shows a guide card in its own window without taking focus, hosting an IGuideContent and pinned
 * near the bottom corner of a Word window or its editor area. The constructor and
 * SourceInitialized resolve the host and anchor handles. _UpdateScales turns the anchor's DPI and
 * this window's WPF DPI into sizes. _UpdateGeometry and _RefreshPositionIfNeeded then turn the
 * target rectangle into Left and Top. Follow-position notifications are coalesced onto the
 * dispatcher, and the static RequestRaiseZ event lets callers reassert Z order on every open card.
 * The card fades and slides in after the first render, and out before closing, reporting the
 * do-not-show-again choice through the dismiss callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;

namespace Elsa.Forms.Guide;

/// <summary>
/// 透明フォーム内容を表示するシェルウィンドウです。
/// </summary>
public partial class GuideShellWindow : Window
{
    /// <summary>
    /// Reference DPI where one device pixel equals one DIP; the sizes below are stated at this DPI
    /// and scaled by the anchor's DPI ratio.
    /// </summary>
    private const int _referenceDpi = 96;
    private const double _referenceCardWidthDip = 360;
    private const double _referenceOuterPaddingDip = 10;
    private const double _referenceBorderThicknessDip = 1;
    private const double _referenceStartupCardContentPaddingDip = 14;
    /// <summary>
    /// Fixed chrome height; the constructor adds the content's BaseHeightPx to it to get the card's
    /// unscaled height.
    /// </summary>
    private const double _referenceStartupCardTotalHeightDip = 70;
    private const int _wmMouseActivate = 0x0021;
    private const int _maNoActivate = 3;
    private const int _wmDpiChanged = 0x02E0;
    private const int _swShowNoActivate = 4;
    private const int _dwmwaExtendedFrameBounds = 9;
    private const uint _swpNoSize = 0x0001;
    private const uint _swpNoMove = 0x0002;
    private const uint _swpNoActivate = 0x0010;
    private const uint _swpNoOwnerZOrder = 0x0200;

    /// <summary>
    /// Editor child window used as the target when the placement anchors to the editor area; zero
    /// means only window frames are used.
    /// </summary>
    private readonly nint _anchorEditorHwnd;
    private readonly Services.AppAdaptor.IAppAdaptor _appAdaptor;
    private readonly IGuideContent _content;
    private readonly ILogger _logger = Elsa.Logging.ElsaLogger.Instance.CreateLogger(nameof(GuideShellWindow));
    private readonly Action _onPrimaryAction;
    private readonly Action _onDismiss;
    private readonly GuidePlacement _placement;
    /// <summary>
    /// Card height at reference DPI, e.g. 70 + 96.5 = 166.5 for the proof-assist content.
    /// </summary>
    private readonly double _startupCardUnscaledHeight;
    /// <summary>
    /// Ratio of the anchor's scale to this window's WPF scale; it multiplies reference sizes into
    /// this window's DIPs.
    /// </summary>
    private double _logicalToDipScale = 1;
    /// <summary>
    /// Card height in the anchor's device pixels, used to place the card above the target's bottom
    /// edge.
    /// </summary>
    private double _cardTotalLogicalHeightPx;
    private HwndSource? _hwndSource;
    private bool _isClosing;
    private int _ownerDpi = _referenceDpi;
    /// <summary>
    /// Last rectangle used for placement; null makes the next refresh reposition unconditionally.
    /// </summary>
    private Elsa.Windows.Win32.RECT? _lastTargetRect;
    /// <summary>
    /// Ancestor of the host, or the host itself. Its DPI drives scaling, it filters Z-order
    /// broadcasts, and if it disappears the card closes.
    /// </summary>
    private nint _anchorWindowHandle = IntPtr.Zero;
    private nint _hostHwnd = IntPtr.Zero;
    /// <summary>
    /// This field and _syncRunning are 0/1 flags changed through Interlocked. They let
    /// follow-position requests from any thread coalesce into one queued dispatcher callback.
    /// </summary>
    private int _repositionPending;
    private int _syncRunning;
    private bool _hasStartedAppearAnimation;
    private TranslateTransform? _slideTranslateTransform;
    /// <summary>
    /// Card width in the anchor's device pixels (reference width times the anchor scale),
    /// subtracted from device coordinates when right-aligning.
    /// </summary>
    private double _widthDip;
    /// <summary>
    /// Anchor DPI divided by 96, e.g. 1.5 at 144 DPI.
    /// </summary>
    private double _screenPerDeviceScale = 1;
    /// <summary>
    /// This window's WPF DPI scale, used to divide device coordinates into DIPs for Left and Top.
    /// </summary>
    private double _deviceToDipScale = 1;
    /// <summary>
    /// Backing delegate shared by every open card; it keeps each subscribed window reachable until
    /// _OnClosed removes its handler.
    /// </summary>
    private static Action<nint>? _requestRaiseZ;

    public GuideShellWindow(Microsoft.Office.Interop.Word.Application wordApp, nint ownerWindowHwnd,
                            IGuideContent content, GuidePlacement placement,
                            Action onPrimaryAction, Action onDismiss, nint anchorEditorHwnd = default)
    {
        InitializeComponent();
        // Starts invisible; _PlayAppearAnimation fades it in after the first render, or forces
        // opacity to 1 if the animation fails.
        Opacity = 0;
        this._content = content;
        this._placement = placement;
        this._onPrimaryAction = onPrimaryAction;
        this._onDismiss = onDismiss;
        this._anchorEditorHwnd = anchorEditorHwnd;
        // E.g. 70 + 120 = 190 for the team-invitation content; scaled later by the anchor's DPI
        // ratio.
        _startupCardUnscaledHeight = _referenceStartupCardTotalHeightDip + content.BaseHeightPx;

        Root.Content = content;
        content.PrimaryActionRequested += _OnPrimaryActionRequested;

        if (Content is FrameworkElement rootContent)
        {
            // Starts 12 units low so the appear animation can slide it up to 0; the close
            // animation reuses it.
            _slideTranslateTransform = new TranslateTransform(0, 12);
            rootContent.RenderTransform = _slideTranslateTransform;
            rootContent.RenderTransformOrigin = new Point(0, 0);
        }

        // Used later to find Word's active window when no host handle is known.
        _appAdaptor = new Services.AppAdaptor.AppAdaptor(wordApp);

        // Together with the mouse-activate hook and the no-activate ShowWindow call, this keeps
        // focus in Word while the card shows.
        ShowActivated = false;

        _hostHwnd = ownerWindowHwnd;
        // Falls back to the host itself when no ancestor is returned.
        _anchorWindowHandle = Elsa.Windows.Win32.GetAncestor(_hostHwnd, 2);
        if (_anchorWindowHandle == IntPtr.Zero)
        {
            _anchorWindowHandle = _hostHwnd;
        }

        // Records the starting DPI so _RefreshPositionIfNeeded can detect a later change.
        _ownerDpi = _GetDpi(_anchorWindowHandle);

        _lastTargetRect = null;
        Closed += _OnClosed;
        SourceInitialized += _OnSourceInitialized;
        Loaded += _OnLoaded;
        ContentRendered += _OnContentRendered;
    }

    /// <summary>
    /// Both accessors update _requestRaiseZ without a lock. Each builds a combined delegate and
    /// retries CompareExchange while another thread changed the field in between, so concurrent
    /// subscribe and unsubscribe lose no handlers.
    /// </summary>
    public static event Action<nint>? RequestRaiseZ
    {
        add
        {
            var snapshot = _requestRaiseZ;
            Action<nint>? comparand;
            do
            {
                comparand = snapshot;
                var updated = comparand + value;
                snapshot = Interlocked.CompareExchange(ref _requestRaiseZ, updated, comparand);
            } while (snapshot != comparand);
        }
        remove
        {
            var snapshot = _requestRaiseZ;
            Action<nint>? comparand;
            do
            {
                comparand = snapshot;
                Action<nint>? updated = comparand - value;
                snapshot = Interlocked.CompareExchange(ref _requestRaiseZ, updated, comparand);
            } while (snapshot != comparand);
        }
    }

    /// <summary>
    /// 親ウィンドウの Z 順が変わったことをすべての透明フォームへ通知し、各々自身の Z 順を再適用させます。
    /// </summary>
    public static void RequestRaiseZNow(nint parentRootHandle)
    {
        // A zero handle makes every subscribed card reassert its Z order; otherwise only cards
        // whose anchor equals the handle react.
        _requestRaiseZ?.Invoke(parentRootHandle);
    }

    public void Reposition()
    {
        // Exceptions are swallowed, leaving the previous size and position in place.
        try
        {
            _UpdateScales();
            _UpdateGeometry();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Converts a reference size into this window's DIPs by multiplying, e.g. 10 becomes 15 at a
    /// ratio of 1.5.
    /// </summary>
    private double _ScreenToDip(double screenPx)
    {
        return screenPx * _logicalToDipScale;
    }

    /// <summary>
    /// Converts anchor device pixels into DIPs for Left and Top, e.g. 1341 becomes 894 at a WPF
    /// scale of 1.5.
    /// </summary>
    private double _DeviceToDip(double deviceUnits)
    {
        return deviceUnits / _deviceToDipScale;
    }

    private void _UpdateScales()
    {
        double screenPerDeviceScale = _anchorWindowHandle == IntPtr.Zero ? 1.0 : _GetDpiScaleFactor(_anchorWindowHandle);
        double deviceToDipScale = _GetWpfDpiScale(this);

        // Non-positive scales fall back to 1 so the later division and products stay finite.
        if (screenPerDeviceScale <= 0)
        {
            screenPerDeviceScale = 1.0;
        }

        if (deviceToDipScale <= 0)
        {
            deviceToDipScale = 1.0;
        }

        _screenPerDeviceScale = screenPerDeviceScale;
        _deviceToDipScale = deviceToDipScale;
        // E.g. an anchor at 144 DPI gives 1.5; if WPF reports this window at 1.0, the ratio is
        // 1.5, so reference sizes grow by half in this window's DIPs.
        _logicalToDipScale = _screenPerDeviceScale / _deviceToDipScale;

        // Device-pixel sizes for placement arithmetic against screen rectangles, e.g. 360 × 1.5 =
        // 540 wide.
        _widthDip = _referenceCardWidthDip * _screenPerDeviceScale;
        _cardTotalLogicalHeightPx = _startupCardUnscaledHeight * _screenPerDeviceScale;

        _ApplyCardLayout();
    }

    private void _ApplyCardLayout()
    {
        // Width, MinWidth and MaxWidth are pinned to one value, as are the heights, so the card
        // keeps a fixed size.
        double width = _ScreenToDip(_referenceCardWidthDip);
        double totalHeight = _ScreenToDip(_startupCardUnscaledHeight);

        Width = width;
        MinWidth = width;
        MaxWidth = width;
        Height = totalHeight;
        MinHeight = totalHeight;
        MaxHeight = totalHeight;
        CardBorder.CornerRadius = new CornerRadius(_ScreenToDip(_referenceOuterPaddingDip));
        CardBorder.BorderThickness = new Thickness(_ScreenToDip(_referenceBorderThicknessDip));
        CardBorder.Padding = new Thickness(_ScreenToDip(_referenceStartupCardContentPaddingDip));
        // Scales the hosted content by the same ratio so its reference-DPI layout fills the scaled
        // card.
        ContentScale.ScaleX = _logicalToDipScale;
        ContentScale.ScaleY = _logicalToDipScale;
    }

    private void _OnPrimaryActionRequested(object? sender, EventArgs e)
    {
        try
        {
            // Runs the caller's action before closing; an exception from it skips the close and is
            // swallowed.
            _onPrimaryAction?.Invoke();

            _CloseWithAnimation();
        }
        catch
        {
        }
    }

    private nint _OnHwndHook(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        // Refuses activation on click, so Word keeps focus while the card still receives the mouse
        // input.
        if (msg == _wmMouseActivate)
        {
            handled = true;
            return _maNoActivate;
        }

        if (msg == _wmDpiChanged)
        {
            // Recomputes scales and position later at Render priority; handled stays false so WPF
            // still processes the DPI change itself.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(_OnDpiChanged));
            handled = false;
        }

        return IntPtr.Zero;
    }

    private void _OnDpiChanged()
    {
        _UpdateScales();
        _UpdateGeometry();
    }

    private void _UpdateGeometry()
    {
        // With no known host, the handle comes from the WPF owner, then from Word's active window;
        // if neither exists the card isn't moved. The anchor, DPI and scales are then re-derived
        // from the host that was found.
        nint hostHwnd = _hostHwnd;
        if (hostHwnd == IntPtr.Zero)
        {
            hostHwnd = new WindowInteropHelper(this).Owner;
            if (hostHwnd == IntPtr.Zero)
            {
                Microsoft.Office.Interop.Word.Window? activeWindow = _appAdaptor.TryGetActiveWindow();
                if (activeWindow == null)
                {
                    return;
                }

                hostHwnd = new IntPtr(activeWindow.Hwnd);
            }

            _hostHwnd = hostHwnd;
            _anchorWindowHandle = Elsa.Windows.Win32.GetAncestor(hostHwnd, 2);
            if (_anchorWindowHandle == IntPtr.Zero)
            {
                _anchorWindowHandle = hostHwnd;
            }

            _ownerDpi = _GetDpi(_anchorWindowHandle);
            // Clears the last rectangle so the next refresh repositions regardless.
            _lastTargetRect = null;
            _UpdateScales();
        }

        if (!_TryGetTargetRect(out Elsa.Windows.Win32.RECT targetRect))
        {
            return;
        }

        _lastTargetRect = targetRect;
        _ownerDpi = _GetDpi(_anchorWindowHandle);

        // Example with both scales at 1.5, right-aligned: target right 1920, bottom 1000, card 540
        // × 249.75, margins 39. Left is (1920 − 540 − 39) / 1.5 = 894, and Top is (1000 − 249.75 −
        // 39) / 1.5 ≈ 474.2.
        _GetRightBottomCoordinate(out double marginHorizontalLogicalPx, out double marginBottomLogicalPx, out double cardTotalLogicalHeightPx);
        double dipHorizontalOffset = _GetEditorAreaHorizontalOffset(targetRect, marginHorizontalLogicalPx);
        // Puts the card's bottom edge marginBottom above the target's bottom.
        double dipLogicalBottomOffset = targetRect.Bottom - cardTotalLogicalHeightPx - marginBottomLogicalPx;
        Left = _DeviceToDip(dipHorizontalOffset);
        Top = _DeviceToDip(dipLogicalBottomOffset);
    }

    private void _OnFollowPositionChanged(int hwnd)
    {
        // Ignores notifications for other windows and any that arrive after closing began; handles
        // are compared as int.
        if (_isClosing || hwnd != (int)_anchorWindowHandle && hwnd != (int)_hostHwnd)
        {
            return;
        }

        _RequestReposition();
    }

    private void _RefreshPositionIfNeeded()
    {
        if (_isClosing)
        {
            return;
        }

        // A destroyed anchor closes the card at once, without the animation or the dismiss
        // callback.
        if (_anchorWindowHandle == IntPtr.Zero || !Elsa.Windows.Win32.IsWindow(_anchorWindowHandle))
        {
            Close();
            return;
        }

        if (!_TryGetTargetRect(out Elsa.Windows.Win32.RECT targetRect))
        {
            return;
        }

        // Unchanged rectangles are skipped, so repeated notifications cost only the rectangle
        // query.
        if (_lastTargetRect.HasValue && _IsSameRect(_lastTargetRect.Value, targetRect))
        {
            return;
        }

        _lastTargetRect = targetRect;
        int dpi = _GetDpi(_anchorWindowHandle);
        // A DPI change needs new sizes, so the full rescale path runs and recomputes the position
        // itself.
        if (dpi != _ownerDpi)
        {
            _ownerDpi = dpi;
            _UpdateScales();
            _UpdateGeometry();
            return;
        }

        // Same placement arithmetic as _UpdateGeometry; a change to one must be mirrored in the
        // other.
        _GetRightBottomCoordinate(out double marginHorizontalLogicalPx, out double marginBottomLogicalPx, out double cardTotalLogicalHeightPx);
        double dipHorizontalOffset = _GetEditorAreaHorizontalOffset(targetRect, marginHorizontalLogicalPx);
        double dipLogicalBottomOffset = targetRect.Bottom - cardTotalLogicalHeightPx - marginBottomLogicalPx;
        Left = _DeviceToDip(dipHorizontalOffset);
        Top = _DeviceToDip(dipLogicalBottomOffset);
    }

    private void _RequestReposition()
    {
        // Records the request first, so a running callback loop sees it even when this call
        // doesn't queue a new one.
        Interlocked.Exchange(ref _repositionPending, 1);
        // Only the caller that flips _syncRunning from 0 to 1 queues the callback; all others
        // return and rely on that loop.
        if (Interlocked.Exchange(ref _syncRunning, 1) == 1)
        {
            return;
        }

        try
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(_DispatcherCallback));
        }
        catch
        {
            // If queueing fails, both flags are reset so a later request can try again.
            Interlocked.Exchange(ref _syncRunning, 0);
            Interlocked.Exchange(ref _repositionPending, 0);
        }
    }

    private void _DispatcherCallback()
    {
        try
        {
            do
            {
                // Clears the flag before refreshing, so a request that arrives during the refresh
                // triggers another pass.
                Interlocked.Exchange(ref _repositionPending, 0);
                _RefreshPositionIfNeeded();
            } while (Volatile.Read(ref _repositionPending) != 0);
        }
        finally
        {
            // A request that lands after the loop's last check but before this reset saw
            // _syncRunning still at 1 and queued nothing, so it is picked up here; the exchange
            // allows only one requeue.
            Interlocked.Exchange(ref _syncRunning, 0);
            if (Volatile.Read(ref _repositionPending) == 1
                && Interlocked.Exchange(ref _syncRunning, 1) == 0)
            {
                try
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(_DispatcherCallback));
                }
                catch
                {
                    Interlocked.Exchange(ref _syncRunning, 0);
                }
            }
        }
    }

    private void _GetRightBottomCoordinate(out double marginHorizontalLogicalPx, out double marginBottomLogicalPx, out double cardTotalLogicalHeightPx)
    {
        cardTotalLogicalHeightPx = _cardTotalLogicalHeightPx;
        // Margins are in reference pixels; scaling by the anchor ratio puts them in the target's
        // device pixels, e.g. 26 becomes 39 at 1.5.
        marginHorizontalLogicalPx = _placement.MarginHorizontalPx * _screenPerDeviceScale;
        marginBottomLogicalPx = _placement.MarginBottomPx * _screenPerDeviceScale;
    }

    private double _GetEditorAreaHorizontalOffset(Elsa.Windows.Win32.RECT targetRect, double marginHorizontalLogicalPx)
    {
        if (_placement.LeftAligned)
        {
            // Left alignment measures from the target's left edge; right alignment subtracts the
            // card width and margin from the right edge.
            return targetRect.Left + marginHorizontalLogicalPx;
        }

        return targetRect.Right - _widthDip - marginHorizontalLogicalPx;
    }

    private static bool _IsSameRect(Elsa.Windows.Win32.RECT left, Elsa.Windows.Win32.RECT right)
    {
        return left.Left == right.Left && left.Top == right.Top && left.Right == right.Right && left.Bottom == right.Bottom;
    }

    private bool _TryGetTargetRect(out Elsa.Windows.Win32.RECT targetRect)
    {
        // Targets are tried in order: the editor client area when the placement asks for it, then
        // the host frame, then the anchor frame. A false result leaves the card where it is.
        if (_placement.AnchorToEditorArea && _GetClientAnchorRect(out targetRect))
        {
            return true;
        }

        if (_hostHwnd != IntPtr.Zero
            && _TryGetWindowRectExcludingFrame(_hostHwnd, out targetRect))
        {
            return true;
        }

        if (_anchorWindowHandle != IntPtr.Zero
            && _TryGetWindowRectExcludingFrame(_anchorWindowHandle, out targetRect))
        {
            return true;
        }

        targetRect = default;
        return false;
    }

    private bool _GetClientAnchorRect(out Elsa.Windows.Win32.RECT targetRect)
    {
        targetRect = default;
        if (_anchorEditorHwnd == IntPtr.Zero || !Elsa.Windows.Win32.IsWindow(_anchorEditorHwnd))
        {
            return false;
        }

        Elsa.Windows.Win32.RECT clientRect;
        if (!Elsa.Windows.Win32.GetClientRect(_anchorEditorHwnd, out clientRect))
        {
            return false;
        }

        // Client rectangles start at 0,0 in client coordinates, so only the top-left corner is
        // converted and the size is added back.
        System.Drawing.Point topLeft = new(clientRect.Left, clientRect.Top);
        if (!Elsa.Windows.Win32.ClientToScreen(_anchorEditorHwnd, ref topLeft))
        {
            return false;
        }

        targetRect = new Elsa.Windows.Win32.RECT
        {
            Left = topLeft.X,
            Top = topLeft.Y,
            Right = topLeft.X + (clientRect.Right - clientRect.Left),
            Bottom = topLeft.Y + (clientRect.Bottom - clientRect.Top)
        };
        return true;
    }

    private static bool _TryGetWindowRectExcludingFrame(nint windowHandle, out Elsa.Windows.Win32.RECT rect)
    {
        try
        {
            // Extended frame bounds leave out the invisible resize border that GetWindowRect
            // includes; a zero HRESULT means success.
            int hr = Elsa.Windows.Win32.DwmGetWindowAttribute(windowHandle,
                                                            _dwmwaExtendedFrameBounds,
                                                            out rect,
                                                            Marshal.SizeOf<Elsa.Windows.Win32.RECT>());
            if (hr == 0)
            {
                return true;
            }
        }
        catch { }

        // Reached when DWM returns a failure or the call throws.
        return Elsa.Windows.Win32.GetWindowRect(windowHandle, out rect);
    }

    private void _PlayAppearAnimation()
    {
        try
        {
            // Guards against ContentRendered firing again, so the card appears only once.
            if (_hasStartedAppearAnimation)
            {
                return;
            }

            _hasStartedAppearAnimation = true;

            _slideTranslateTransform ??= _FindSlideTranslateTransform();

            QuadraticEase ease = new() { EasingMode = EasingMode.EaseOut };

            BeginAnimation(OpacityProperty, new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(160),
                EasingFunction = ease
            });

            if (_slideTranslateTransform != null)
            {
                _slideTranslateTransform.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation
                {
                    From = 12,
                    To = 0,
                    Duration = TimeSpan.FromMilliseconds(160),
                    EasingFunction = ease
                });
            }
        }
        catch
        {
            // Makes the card visible even if the animation can't start.
            Opacity = 1;
        }
    }

    private void _CloseWithAnimation()
    {
        // The flag also stops follow-position refreshes during the fade-out.
        if (_isClosing)
        {
            return;
        }

        _isClosing = true;

        try
        {
            // Both close paths report the checkbox here, so the dismiss callback runs only when it
            // is checked.
            if (DoNotShowAgainCheckBox.IsChecked.GetValueOrDefault())
            {
                _onDismiss?.Invoke();
            }

            _slideTranslateTransform ??= _FindSlideTranslateTransform();

            QuadraticEase ease = new() { EasingMode = EasingMode.EaseIn };

            DoubleAnimation opacityAnimation = new()
            {
                From = Opacity,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(140),
                EasingFunction = ease
            };
            // Only the opacity animation triggers the actual Close, after its 140 ms.
            opacityAnimation.Completed += _OnClosingAnimationCompleted;
            BeginAnimation(OpacityProperty, opacityAnimation);

            if (_slideTranslateTransform != null)
            {
                _slideTranslateTransform.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation
                {
                    From = 0,
                    To = 8,
                    Duration = TimeSpan.FromMilliseconds(140),
                    EasingFunction = ease
                });
            }
        }
        catch
        {
            // Falls back to closing without animation.
            _CloseImmediately();
        }
    }

    private TranslateTransform? _FindSlideTranslateTransform()
    {
        // Used when the transform wasn't captured in the constructor. It finds a
        // TranslateTransform set directly or inside a TransformGroup; with null, only the opacity
        // animates.
        if (Content is not FrameworkElement rootContent)
        {
            return null;
        }

        if (rootContent.RenderTransform is TranslateTransform translateTransform)
        {
            return translateTransform;
        }

        if (rootContent.RenderTransform is TransformGroup transformGroup)
        {
            foreach (Transform child in transformGroup.Children)
            {
                if (child is TranslateTransform childTransform)
                {
                    return childTransform;
                }
            }
        }

        return null;
    }

    private void _CloseImmediately()
    {
        // Separate try blocks let the window close even when the dismiss callback throws.
        try
        {
            if (DoNotShowAgainCheckBox.IsChecked.GetValueOrDefault())
            {
                _onDismiss?.Invoke();
            }
        }
        catch
        {
        }

        try
        {
            Close();
        }
        catch
        {
        }
    }

    private static double _GetDpiScaleFactor(nint hwnd)
    {
        try
        {
            int dpi = Elsa.Windows.Win32.GetDpiForWindow(hwnd);
            // E.g. 120 DPI gives 1.25; zero, which GetDpiForWindow returns for an invalid handle,
            // falls back to 1.
            return dpi == 0 ? 1.0 : dpi / (double)_referenceDpi;
        }
        catch
        {
            return 1.0;
        }
    }

    private static int _GetDpi(nint hwnd)
    {
        try
        {
            int dpi = Elsa.Windows.Win32.GetDpiForWindow(hwnd);
            // Non-positive values fall back to 96, so DPI comparisons still work.
            return dpi > 0 ? dpi : _referenceDpi;
        }
        catch
        {
            return _referenceDpi;
        }
    }

    private static double _GetWpfDpiScale(Window window)
    {
        try
        {
            DpiScale dpiScale = VisualTreeHelper.GetDpi(window);
            // Uses only the horizontal scale; a non-positive value or a failed read gives 1.
            return dpiScale.DpiScaleX <= 0 ? 1.0 : dpiScale.DpiScaleX;
        }
        catch
        {
            return 1.0;
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        // Removes the message hook before disposing the source; base.OnClosed then raises Closed,
        // which runs _OnClosed.
        _hwndSource?.RemoveHook(_OnHwndHook);
        _hwndSource?.Dispose();
        _hwndSource = null;
        base.OnClosed(e);
    }

    private void _OnSourceInitialized(object? sender, EventArgs e)
    {
        // Covers cards created without an owner handle by using the WPF owner set before showing.
        if (_hostHwnd == IntPtr.Zero)
        {
            nint ownerHandle = new WindowInteropHelper(this).Owner;
            if (ownerHandle != IntPtr.Zero)
            {
                _hostHwnd = ownerHandle;
                _anchorWindowHandle = Elsa.Windows.Win32.GetAncestor(ownerHandle, 2);
                if (_anchorWindowHandle == IntPtr.Zero)
                {
                    _anchorWindowHandle = ownerHandle;
                }

                _ownerDpi = _GetDpi(_anchorWindowHandle);
                _lastTargetRect = null;
            }
        }

        // Runs once the window handle exists, before Loaded positions the card.
        _UpdateScales();

        nint hwnd = new WindowInteropHelper(this).Handle;
        _hwndSource = HwndSource.FromHwnd(hwnd);
        _hwndSource?.AddHook(_OnHwndHook);

        // These static subscriptions keep this window referenced until _OnClosed removes them.
        Services.AddinServices.AddinServices.WindowFollowPositionChanged += _OnFollowPositionChanged;
        RequestRaiseZ += _RequestRaiseZNow;
    }

    private void _OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            Reposition();
            // Shows the card without activation only after the first placement, so it appears at
            // its final spot.
            Elsa.Windows.Win32.ShowWindow(new WindowInteropHelper(this).Handle, _swShowNoActivate);

            if (_anchorWindowHandle != IntPtr.Zero)
            {
                // Tells the layer coordinator that a guide appeared on this anchor; _OnClosed
                // sends the same notice on close.
                Services.WindowLayer.WindowLayerCoordinator.NotifyStartupGuideChanged(_anchorWindowHandle);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Consts.GUIDE_WINDOW_INITIALIZATION_FAILED_1);
        }
    }

    private void _OnContentRendered(object? sender, EventArgs e)
    {
        // Queued behind the first render, so the fade starts from a drawn frame.
        Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(_PlayAppearAnimation));
    }

    private void _RequestRaiseZNow(nint parentRootHandle)
    {
        // A zero handle is a broadcast to every card.
        if (parentRootHandle == IntPtr.Zero)
        {
            _ReassertZOrder();
            return;
        }

        if (_anchorWindowHandle != IntPtr.Zero && _anchorWindowHandle == parentRootHandle)
        {
            _ReassertZOrder();
        }
    }

    private void _ReassertZOrder()
    {
        nint hwnd = new WindowInteropHelper(this).Handle;
        if (hwnd == IntPtr.Zero)
        {
            return;
        }

        // An insert-after handle of zero moves the card to the top of its Z order; the flags leave
        // position, size, activation and the owner's order unchanged.
        Elsa.Windows.Win32.SetWindowPos(hwnd,
                                IntPtr.Zero,
                                0,
                                0,
                                0,
                                0,
                                _swpNoMove | _swpNoSize | _swpNoActivate | _swpNoOwnerZOrder);
    }

    private void _CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Takes the same animated path as the primary action, so the checkbox is honored.
        _CloseWithAnimation();
    }

    private void _OnClosed(object? sender, EventArgs e)
    {
        // Undoes the subscriptions made in the constructor and SourceInitialized, so static events
        // stop referencing the closed window.
        _content.PrimaryActionRequested -= _OnPrimaryActionRequested;
        RequestRaiseZ -= _RequestRaiseZNow;
        Services.AddinServices.AddinServices.WindowFollowPositionChanged -= _OnFollowPositionChanged;

        if (_anchorWindowHandle != IntPtr.Zero)
        {
            Services.WindowLayer.WindowLayerCoordinator.NotifyStartupGuideChanged(_anchorWindowHandle);
        }
    }

    private void _OnClosingAnimationCompleted(object? sender, EventArgs e)
    {
        try
        {
            // Closes once the fade-out finishes; exceptions are swallowed.
            Close();
        }
        catch
        {
        }
    }
}
