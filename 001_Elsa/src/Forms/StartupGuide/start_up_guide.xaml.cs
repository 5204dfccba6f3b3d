/*
 * A small WPF window that shows a guide over a Word window without taking focus. It pins itself
 * near the bottom-right corner of its owner and scales its layout to that window's DPI. The
 * constructor resolves the owner and root handles, and SourceInitialized hooks the window
 * procedure and subscribes to position-follow notifications and the static raise event. Loaded
 * places and shows the window. Follow notifications are merged through two interlocked flags into
 * dispatcher passes that move the window when the target rectangle changes. The buttons run a
 * fade-out that can store the dismissed setting before Close removes the hook and unsubscribes.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Elsa.Services.AddinServices;
using Elsa.Services.AppAdaptor;
using Elsa.Services.WindowLayer;
using Elsa.Settings.Services;
using Win32 = Elsa.Windows.Win32;
using RECT = Elsa.Windows.Win32.RECT;

namespace Elsa.Forms.StartupGuide {
    /// <summary>
    /// StartupGuide.xaml 的互動邏輯
    /// </summary>
    public partial class StartupGuide : Window {
        /// <summary>
        /// Used only by UpdateLocation, to find Word's active window when no owner handle is known.
        /// </summary>
        private readonly IAppAdaptor _wordApp;
        /// <summary>
        /// Invoked by OnDateChanged just before the guide closes.
        /// </summary>
        private readonly Action _openProofPane;

        /// <summary>
        /// Fallback DPI when GetDpiForWindow returns zero or throws.
        /// </summary>
        private const int DefaultDPI = 96;
        /// <summary>
        /// Layout sizes in device-independent units at 96 DPI; ApplyDipDimensions multiplies each
        /// by _dipScale, so with a 144 DPI target and a WPF scale of 1.0 the width becomes 360 ×
        /// 1.5 = 540.
        /// </summary>
        private const double GuideWidthDip = 360.0;
        private const double GuideHeightDip = 168.0;
        private const double GuideCornerDip = 10.0;
        private const double GuideBorderDip = 1.0;
        private const double GuidePaddingDip = 14.0;
        private const double HeadlineFontDip = 16.0;
        private const double HeadlineLineDip = 22.5;
        private const double BodyFontDip = 14.0;
        private const double BodyLineDip = 21.25;
        private const double BottomAreaDip = 64.0;
        private const double ActionButtonDip = 28.0;
        private const double ActionButtonFontDip = 12.0;
        private const double DontShowRowHeightDip = 32.0;
        private const double DontShowBoxDip = 16.0;
        private const double DontShowTextHeightDip = 20.0;
        private const double DontShowGapDip = 8.0;
        private const double GotItWidthDip = 69.0;
        private const double GotItHeightDip = 32.0;
        private const double GotItTextHeightDip = 16.0;
        private const double GotItCornerDip = 8.0;
        private const double CheckCornerDip = 3.0;
        /// <summary>
        /// Win32 values: extended-frame-bounds attribute for DwmGetWindowAttribute, GA_ROOT,
        /// WM_MOUSEACTIVATE, WM_DPICHANGED, MA_NOACTIVATE and SW_SHOWNOACTIVATE.
        /// </summary>
        private const int AppDwmExtendedFrameBounds = 9;
        private const uint GaRoot = 2;
        private const int WmMouseActivate = 0x0021;
        private const int WmDpiChanged = 0x02E0;
        private const int MaNoActivate = 3;
        private const int SwShowNoActivate = 4;
        /// <summary>
        /// SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_NOOWNERZORDER, so SetWindowPos only
        /// changes Z order.
        /// </summary>
        private const uint SwpRaiseFlags = 0x0213;
        /// <summary>
        /// Static, so it is shared by every open guide; each instance subscribes in
        /// OnSourceInitialized and unsubscribes in OnWindowClosed.
        /// </summary>
        public static event Action<IntPtr> RequestRaiseZ;

        /// <summary>
        /// _targetScale is the root window's DPI / 96, _wpfScale is WPF's own scale for this
        /// window, and _dipScale is their ratio, so WPF's scaling of DIP values gives target-scaled
        /// pixels.
        /// </summary>
        private double _targetScale = 1.0;
        private double _wpfScale = 1.0;
        private double _dipScale = 1.0;
        private HwndSource _hwndSource;
        /// <summary>
        /// 0/1 flags changed only through Interlocked and Volatile; see ScheduleTargetFollow and
        /// RunTargetFollow.
        /// </summary>
        private int _followPending;
        private int _followScheduled;
        private IntPtr _ownerHwnd = IntPtr.Zero;
        private IntPtr _rootHwnd = IntPtr.Zero;
        /// <summary>
        /// Last rectangle the guide was placed against; null makes the next FollowTarget reposition
        /// even if nothing moved.
        /// </summary>
        private RECT? _lastTargetRect;
        private int _targetDpi = DefaultDPI;
        /// <summary>
        /// Guide size in physical pixels, the DIP constant times _targetScale.
        /// </summary>
        private double _guideHeightPx;
        private double _guideWidthPx;
        private TranslateTransform _slideTransform;
        /// <summary>
        /// Makes the fade-in run at most once.
        /// </summary>
        private bool _fadeInStarted;
        /// <summary>
        /// Set by CloseAnimated; stops follow handling and repeated close requests.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// Starts fully transparent and shifted 12 units down, so the fade-in slides up from
        /// hidden, and ShowActivated is false so showing does not take focus from Word.
        /// </summary>
        public StartupGuide(Microsoft.Office.Interop.Word.Application wordApp, IntPtr ownerWindowHwnd, Action openProofPane) {
            InitializeComponent();
            Opacity = 0;
            if (Content is FrameworkElement rootElement) {
                _slideTransform = new TranslateTransform(0, 12);
                rootElement.RenderTransform = _slideTransform;
                rootElement.RenderTransformOrigin = new System.Windows.Point(0, 0);
            }
            this._wordApp = new AppAdaptor(wordApp);
            this._openProofPane = openProofPane;
            ShowActivated = false;
            this._ownerHwnd = ownerWindowHwnd;
            // Placement and DPI use the top-level ancestor; if GetAncestor returns zero, the owner
            // handle itself is used.
            this._rootHwnd = Win32.GetAncestor(this._ownerHwnd, GaRoot);
            if (this._rootHwnd == IntPtr.Zero) {
                this._rootHwnd = this._ownerHwnd;
            }
            this._targetDpi = GetWindowDpi(this._rootHwnd);
            _lastTargetRect = null;
            this.Closed += OnWindowClosed;
            this.SourceInitialized += OnSourceInitialized;
            this.Loaded += OnLoaded;
            this.ContentRendered += OnContentRendered;
        }

        /// <summary>
        /// A zero handle raises every open guide; otherwise only guides whose root handle matches
        /// react, as filtered in OnRequestRaiseZ.
        /// </summary>
        public static void RequestRaiseZNow(IntPtr parentRootHandle) {
            RequestRaiseZ?.Invoke(parentRootHandle);
        }

        private double Dip(double dip) {
            return dip * _dipScale;
        }

        /// <summary>
        /// Converts physical pixels to WPF units for Left and Top; 1200 px at a WPF scale of 1.25
        /// gives 960.
        /// </summary>
        private double Px(double dip) {
            return dip / _wpfScale;
        }

        /// <summary>
        /// Non-positive scales fall back to 1.0. Because this ends in ApplyDipDimensions, it
        /// touches named XAML elements and needs InitializeComponent to have run first.
        /// </summary>
        private void UpdateDpiScale() {
            var targetScale = this._rootHwnd == IntPtr.Zero ? 1.0 : GetWindowScaleY(this._rootHwnd);
            var wpfScale = GetWpfScale(this);
            if (targetScale <= 0) targetScale = 1.0;
            if (wpfScale <= 0) wpfScale = 1.0;
            this._targetScale = targetScale;
            this._wpfScale = wpfScale;
            this._dipScale = this._targetScale / this._wpfScale;
            this._guideWidthPx = GuideWidthDip * this._targetScale;
            this._guideHeightPx = GuideHeightDip * this._targetScale;
            ApplyDipDimensions();
        }

        /// <summary>
        /// Answering WM_MOUSEACTIVATE with MA_NOACTIVATE keeps clicks from activating the guide.
        /// WM_DPICHANGED leaves handled false so WPF still processes it, and the rescale is queued
        /// on the dispatcher.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            if (msg == WmMouseActivate) {
                handled = true;
                return new IntPtr(MaNoActivate);
            }

            if (msg == WmDpiChanged) {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(OnDpiChanged));
                handled = false;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Width and height are pinned through Min and Max as well, so layout cannot resize the
        /// window.
        /// </summary>
        private void ApplyDipDimensions() {
            var width = Dip(GuideWidthDip);
            var height = Dip(GuideHeightDip);
            this.Width = width;
            this.MinWidth = width;
            this.MaxWidth = width;
            this.Height = height;
            this.MinHeight = height;
            this.MaxHeight = height;
            this.RootBorder.CornerRadius = new CornerRadius(Dip(GuideCornerDip));
            this.RootBorder.BorderThickness = new Thickness(Dip(GuideBorderDip));
            this.RootBorder.Padding = new Thickness(Dip(GuidePaddingDip));
            this.HeadlineText.FontSize = Dip(HeadlineFontDip);
            this.HeadlineText.LineHeight = Dip(HeadlineLineDip);
            this.HeadlineText.Margin = new Thickness(0, 0, 0, Dip(10));
            this.BodyText.FontSize = Dip(BodyFontDip);
            this.BodyText.LineHeight = Dip(BodyLineDip);
            this.BottomArea.CornerRadius = new CornerRadius(Dip(8));
            this.BottomArea.BorderThickness = new Thickness(Dip(GuideBorderDip));
            this.BottomArea.Height = Dip(BottomAreaDip);
            this.BottomArea.Padding = new Thickness(Dip(16), 0, Dip(12), 0);
            this.CloseButton.Width = Dip(ActionButtonDip);
            this.CloseButton.Height = Dip(ActionButtonDip);
            this.CloseButton.Margin = new Thickness(Dip(12), 0, 0, 0);
            // ApplyTemplate makes the template parts exist before FindName; a part that is not
            // found is skipped.
            this.CloseButton.ApplyTemplate();
            if (this.CloseButton.Template?.FindName("CloseGlyph", this.CloseButton) is System.Windows.Shapes.Path closeGlyph) {
                closeGlyph.Width = Dip(16);
                closeGlyph.Height = Dip(16);
            }

            this.FooterGrid.Margin = new Thickness(0, Dip(10), 0, 0);
            this.DontShowRow.Height = Dip(DontShowRowHeightDip);
            this.DontShowRow.MinHeight = Dip(DontShowRowHeightDip);
            this.DontShowCheckBox.FontSize = Dip(BodyFontDip);
            this.DontShowCheckBox.Height = Dip(DontShowRowHeightDip);
            this.DontShowCheckBox.MinHeight = Dip(DontShowRowHeightDip);
            this.DontShowCheckBox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.DontShowCheckBox.Margin = new Thickness(0, 0, Dip(10), 0);
            this.DontShowLabel.FontSize = Dip(BodyFontDip);
            this.DontShowLabel.LineHeight = Dip(DontShowTextHeightDip);
            this.DontShowLabel.Height = Dip(DontShowTextHeightDip);
            this.ActionButton.FontSize = Dip(ActionButtonFontDip);
            this.ActionButton.Width = Dip(GotItWidthDip);
            this.ActionButton.Height = Dip(GotItHeightDip);
            this.ActionButtonText.FontSize = Dip(ActionButtonFontDip);
            this.ActionButtonText.LineHeight = Dip(GotItTextHeightDip);
            this.ActionButtonText.Height = Dip(GotItTextHeightDip);
            this.ActionButton.ApplyTemplate();
            if (this.ActionButton.Template?.FindName("GotItShadowElsa", this.ActionButton) is Border shadowBorder) {
                shadowBorder.CornerRadius = new CornerRadius(Dip(GotItCornerDip));
            }

            this.DontShowCheckBox.ApplyTemplate();
            var boxSize = Dip(DontShowBoxDip);
            if (this.DontShowCheckBox.Template?.FindName("CheckBoxVisual", this.DontShowCheckBox) is FrameworkElement checkBoxVisual && checkBoxVisual != null) {
                checkBoxVisual.Width = boxSize;
                checkBoxVisual.Height = boxSize;
                if (checkBoxVisual is Border checkBoxBorder && checkBoxBorder != null) {
                    checkBoxBorder.CornerRadius = new CornerRadius(Dip(CheckCornerDip));
                    checkBoxBorder.BorderThickness = new Thickness(Dip(GuideBorderDip));
                }
            }

            if (this.DontShowCheckBox.Template?.FindName("CheckBoxPanel", this.DontShowCheckBox) is Border checkBoxPanel && checkBoxPanel != null) {
                checkBoxPanel.CornerRadius = new CornerRadius(Dip(CheckCornerDip));
            }

            if (this.DontShowCheckBox.Template?.FindName("CheckGlyph", this.DontShowCheckBox) is FrameworkElement checkGlyph && checkGlyph != null) {
                // Two border widths, scaled, for example 3 px of margin at a _dipScale of 1.5.
                var glyphMargin = Dip(GuideBorderDip * 2);
                checkGlyph.Margin = new Thickness(glyphMargin);
            }

            if (this.DontShowCheckBox.Template?.FindName("LabelHost", this.DontShowCheckBox) is FrameworkElement labelHost && labelHost != null) {
                labelHost.Margin = new Thickness(Dip(DontShowGapDip), 0, 0, 0);
            }
        }

        /// <summary>
        /// Positions before showing, shows with SW_SHOWNOACTIVATE, then tells the layer
        /// coordinator. Any exception is swallowed, which can leave the guide hidden or unplaced.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            try {
                Reposition();
                Win32.ShowWindow(new WindowInteropHelper(this).Handle, SwShowNoActivate);
                if (this._rootHwnd != IntPtr.Zero) {
                    WindowLayerCoordinator.NotifyStartupGuideChanged(this._rootHwnd);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Unsubscribing both static events stops callbacks into a closed window and lets it be
        /// collected; the coordinator is told again so it sees the guide gone.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e) {
            RequestRaiseZ -= OnRequestRaiseZ;
            AddinServices.WindowFollowPositionChanged -= OnTargetWindowFollowed;
            if (this._rootHwnd != IntPtr.Zero) {
                WindowLayerCoordinator.NotifyStartupGuideChanged(this._rootHwnd);
            }
        }

        /// <summary>
        /// If no owner handle was passed in, the WPF Owner's handle is adopted here, the first
        /// point at which the window has a handle for the hook.
        /// </summary>
        private void OnSourceInitialized(object sender, EventArgs e) {
            if (this._ownerHwnd == IntPtr.Zero) {
                var ownerHandle = new WindowInteropHelper(this).Owner;
                if (ownerHandle != IntPtr.Zero) {
                    this._ownerHwnd = ownerHandle;
                    this._rootHwnd = Win32.GetAncestor(ownerHandle, GaRoot);
                    if (this._rootHwnd == IntPtr.Zero) {
                        this._rootHwnd = ownerHandle;
                    }
                    this._targetDpi = GetWindowDpi(this._rootHwnd);
                    _lastTargetRect = null;
                }
            }

            UpdateDpiScale();
            var handle = new WindowInteropHelper(this).Handle;
            this._hwndSource = HwndSource.FromHwnd(handle);
            this._hwndSource?.AddHook(WndProc);
            AddinServices.WindowFollowPositionChanged += OnTargetWindowFollowed;
            RequestRaiseZ += OnRequestRaiseZ;
        }
        /// <summary>
        /// If the callback throws, CloseAnimated is never reached and the guide stays open.
        /// </summary>
        private void OnDateChanged(object sender, RoutedEventArgs e) {
            try {
                _openProofPane?.Invoke();
                CloseAnimated();
            } catch {
            }
        }

        private void OnClose(object sender, RoutedEventArgs e) {
            CloseAnimated();
        }

        /// <summary>
        /// Queued at Render priority after the first render; FadeInAndClose's own flag keeps it
        /// from running twice.
        /// </summary>
        private void OnContentRendered(object sender, EventArgs e) {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(FadeInAndClose));
        }

        private void OnDpiChanged() {
            UpdateDpiScale();
            UpdateLocation();
        }

        /// <summary>
        /// Public entry for re-placement; any failure is swallowed and the window stays where it
        /// was.
        /// </summary>
        public void Reposition() {
            try {
                UpdateDpiScale();
                UpdateLocation();
            } catch {
            }
        }

        /// <summary>
        /// The owner is resolved from the stored handle, then WPF's Owner, then Word's active
        /// window; with none, it returns without moving. Example at scale 1.0 with target right
        /// 1920 and bottom 1040: left = 1920 − 360 − 26 = 1534, top = 1040 − 168 − 26 = 846.
        /// </summary>
        private void UpdateLocation() {
            var ownerHwnd = this._ownerHwnd;
            if (ownerHwnd == IntPtr.Zero) {
                ownerHwnd = new WindowInteropHelper(this).Owner;
                if (ownerHwnd == IntPtr.Zero) {
                    var activeWindow = this._wordApp.TryGetActiveWindow();
                    if (activeWindow == null) {
                        return;
                    }
                    ownerHwnd = new IntPtr(activeWindow.Hwnd);
                }
                this._ownerHwnd = ownerHwnd;
                this._rootHwnd = Win32.GetAncestor(ownerHwnd, GaRoot);
                if (this._rootHwnd == IntPtr.Zero) {
                    this._rootHwnd = ownerHwnd;
                }
                this._targetDpi = GetWindowDpi(this._rootHwnd);
                _lastTargetRect = null;
                UpdateDpiScale();
            }
            if (!TryGetTargetRect(out var targetRect)) {
                return;
            }
            // Recording the rectangle lets FollowTarget skip later notifications when nothing
            // moved.
            _lastTargetRect = targetRect;
            this._targetDpi = GetWindowDpi(this._rootHwnd);
            GetGuideMargins(out var rightMargin, out var bottomMargin, out var guideHeight);
            var left = targetRect.Right - this._guideWidthPx - rightMargin;
            var top = targetRect.Bottom - guideHeight - bottomMargin;
            Left = Px(left);
            Top = Px(top);
        }

        /// <summary>
        /// Handles are compared as ints against both the root and owner handles; other windows and
        /// any notification after closing began are ignored.
        /// </summary>
        private void OnTargetWindowFollowed(int hwnd) {
            if (_closing || hwnd != this._rootHwnd.ToInt32() && hwnd != this._ownerHwnd.ToInt32()) {
                return;
            }

            ScheduleTargetFollow();
        }

        /// <summary>
        /// A zero handle means raise unconditionally; otherwise only a matching root handle raises.
        /// </summary>
        private void OnRequestRaiseZ(IntPtr rootHandle) {
            if (rootHandle == IntPtr.Zero) {
                RaiseAboveWordDocumentWindow();
                return;
            }
            if (this._rootHwnd != IntPtr.Zero && this._rootHwnd == rootHandle) {
                RaiseAboveWordDocumentWindow();
            }
        }

        /// <summary>
        /// 强制将 StartupGuide 置于 Z 序顶部。
        /// </summary>
        private void RaiseAboveWordDocumentWindow() {
            // The handle is zero before the window's source exists, in which case nothing is done.
            var handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero) {
                return;
            }

            // A null insert-after handle is HWND_TOP.
            Win32.SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, SwpRaiseFlags);
        }

        /// <summary>
        /// Closes the guide when the root window no longer exists. A changed DPI triggers a full
        /// rescale and UpdateLocation; otherwise it uses the same corner formula with the current
        /// scale.
        /// </summary>
        private void FollowTarget() {
            if (_closing) {
                return;
            }

            if (this._rootHwnd == IntPtr.Zero || !Win32.IsWindow(this._rootHwnd)) {
                Close();
                return;
            }

            if (!TryGetTargetRect(out var targetRect)) {
                return;
            }

            if (this._lastTargetRect.HasValue && AreRectsEqual(this._lastTargetRect.Value, targetRect)) {
                return;
            }

            this._lastTargetRect = targetRect;
            var dpi = GetWindowDpi(this._rootHwnd);
            if (dpi != this._targetDpi) {
                this._targetDpi = dpi;
                UpdateDpiScale();
                UpdateLocation();
                return;
            }
            GetGuideMargins(out var rightMargin, out var bottomMargin, out var guideHeight);
            var left = targetRect.Right - this._guideWidthPx - rightMargin;
            var top = targetRect.Bottom - guideHeight - bottomMargin;
            Left = Px(left);
            Top = Px(top);
        }

        /// <summary>
        /// Every call marks work pending, but only the caller that flips _followScheduled from 0
        /// queues a run; a burst of notifications yields one queued pass. If BeginInvoke throws,
        /// both flags are cleared so later calls can queue again.
        /// </summary>
        private void ScheduleTargetFollow() {
            Interlocked.Exchange(ref _followPending, 1);
            if (Interlocked.Exchange(ref _followScheduled, 1) == 1) {
                return;
            }

            try {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(RunTargetFollow));
            } catch {
                Interlocked.Exchange(ref _followScheduled, 0);
                Interlocked.Exchange(ref _followPending, 0);
            }
        }

        /// <summary>
        /// Pending is cleared before each FollowTarget, so a notification arriving meanwhile causes
        /// another loop. After _followScheduled is cleared, pending is checked again, because a
        /// request in that gap saw scheduled = 1 and queued nothing.
        /// </summary>
        private void RunTargetFollow() {
            try {
                do {
                    Interlocked.Exchange(ref _followPending, 0);
                    FollowTarget();
                } while (Volatile.Read(ref _followPending) != 0);
            } finally {
                Interlocked.Exchange(ref _followScheduled, 0);
                if (Volatile.Read(ref _followPending) == 1 && Interlocked.Exchange(ref _followScheduled, 1) == 0) {
                    try {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(RunTargetFollow));
                    } catch {
                        Interlocked.Exchange(ref _followScheduled, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Fixed 26-unit margins scaled to physical pixels, for example 32.5 px at a target scale
        /// of 1.25.
        /// </summary>
        private void GetGuideMargins(out double rightMargin, out double bottomMargin, out double guideHeight) {
            rightMargin = 26.0 * this._targetScale;
            bottomMargin = 26.0 * this._targetScale;
            guideHeight = this._guideHeightPx;
        }

        private static bool AreRectsEqual(RECT first, RECT second) {
            return first.Left == second.Left && first.Top == second.Top && first.Right == second.Right && first.Bottom == second.Bottom;
        }

        /// <summary>
        /// The owner window is tried first and the root second; if neither yields a rectangle the
        /// caller leaves the window unmoved.
        /// </summary>
        private bool TryGetTargetRect(out RECT targetRect) {
            if (this._ownerHwnd != IntPtr.Zero && TryGetWindowRect(this._ownerHwnd, out targetRect)) {
                return true;
            }

            if (this._rootHwnd != IntPtr.Zero && TryGetWindowRect(this._rootHwnd, out targetRect)) {
                return true;
            }

            targetRect = default;
            return false;
        }

        /// <summary>
        /// The DWM extended frame bounds exclude the invisible resize border that GetWindowRect
        /// includes. A non-zero result or an exception falls back to GetWindowRect.
        /// </summary>
        private static bool TryGetWindowRect(IntPtr hwnd, out RECT rect) {
            try {
                if (Win32.DwmGetWindowAttribute(hwnd, AppDwmExtendedFrameBounds, out rect, Marshal.SizeOf<RECT>()) == 0) {
                    return true;
                }
            } catch {
            }

            return Win32.GetWindowRect(hwnd, out rect);
        }

        /// <summary>
        /// Runs once: a 160 ms ease-out from opacity 0 to 1 and slide from 12 to 0. If no
        /// TranslateTransform can be found the slide is skipped, and on any exception the window is
        /// simply made opaque.
        /// </summary>
        private void FadeInAndClose() {
            try {
                if (_fadeInStarted) {
                    return;
                }

                _fadeInStarted = true;
                if (_slideTransform == null) {
                    _slideTransform = Transform();
                }

                var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                BeginAnimation(OpacityProperty, new DoubleAnimation { From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(160), EasingFunction = ease });
                _slideTransform?.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation { From = 12, To = 0, Duration = TimeSpan.FromMilliseconds(160), EasingFunction = ease });
            } catch {
                Opacity = 1;
            }
        }

        /// <summary>
        /// 以淡出动画关闭窗体。
        /// </summary>
        private void CloseAnimated() {
            // _closing is set first so further clicks and follow notifications are ignored. The
            // fade runs from the current opacity to 0 over 140 ms, with Close called on
            // completion; on an exception the window closes without animation.
            if (_closing) {
                return;
            }

            _closing = true;
            try {
                if (DontShowCheckBox.IsChecked == true) {
                    SettingsService.Instance.StartupGuideDismissed = true;
                }

                if (_slideTransform == null) {
                    _slideTransform = Transform();
                }

                var ease = new QuadraticEase { EasingMode = EasingMode.EaseIn };
                var fadeOut = new DoubleAnimation { From = Opacity, To = 0, Duration = TimeSpan.FromMilliseconds(140), EasingFunction = ease };
                fadeOut.Completed += OnCloseAnimationCompleted;
                BeginAnimation(OpacityProperty, fadeOut);
                _slideTransform?.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation { From = 0, To = 8, Duration = TimeSpan.FromMilliseconds(140), EasingFunction = ease });
            } catch {
                ClosingImmediately();
            }
        }

        private void OnCloseAnimationCompleted(object sender, EventArgs e) {
            try {
                Close();
            } catch {
            }
        }

        /// <summary>
        /// Reuses a TranslateTransform already on the root content, or the first one inside a
        /// TransformGroup; otherwise null, and animations on it are skipped through the
        /// null-conditional calls.
        /// </summary>
        private TranslateTransform Transform() {
            if (Content is not FrameworkElement rootElement) {
                return null;
            }

            if (rootElement.RenderTransform is TranslateTransform translate) {
                return translate;
            }

            if (rootElement.RenderTransform is TransformGroup group) {
                foreach (var child in group.Children) {
                    if (child is TranslateTransform groupedTranslate) {
                        return groupedTranslate;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each step has its own try, so a failure saving the setting still lets Close run.
        /// </summary>
        private void ClosingImmediately() {
            try {
                if (DontShowCheckBox.IsChecked == true) {
                    SettingsService.Instance.StartupGuideDismissed = true;
                }
            } catch {
            }

            try {
                Close();
            } catch {
            }
        }

        /// <summary>
        /// Returns DPI / 96, for example 120 → 1.25; zero or an exception gives 1.0.
        /// </summary>
        private static double GetWindowScaleY(IntPtr hwnd) {
            try {
                var dpi = Win32.GetDpiForWindow(hwnd);
                return dpi == 0 ? 1.0 : dpi / 96.0;
            } catch {
                return 1.0;
            }
        }

        private static int GetWindowDpi(IntPtr hwnd) {
            try {
                var dpi = Win32.GetDpiForWindow(hwnd);
                return dpi > 0 ? dpi : DefaultDPI;
            } catch {
                return DefaultDPI;
            }
        }

        /// <summary>
        /// Uses the horizontal scale only; non-positive values or exceptions give 1.0.
        /// </summary>
        private static double GetWpfScale(Window window) {
            try {
                var dpiScale = VisualTreeHelper.GetDpi(window);
                return dpiScale.DpiScaleX <= 0 ? 1.0 : dpiScale.DpiScaleX;
            } catch {
                return 1.0;
            }
        }

        /// <summary>
        /// Removes the hook before base.OnClosed raises Closed, so OnWindowClosed runs after the
        /// hook is gone.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            this._hwndSource?.RemoveHook(WndProc);
            this._hwndSource?.Dispose();
            this._hwndSource = null;
            base.OnClosed(e);
        }
    }
}
