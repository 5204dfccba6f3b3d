/*
 * Shows a non-activating toast alert over a Word window. Sizes are given in points and scaled by
 * Word's DPI. Screen coordinates are worked out in physical pixels and then divided by the WPF DPI
 * scale of the alert window. ShowOnWord builds the window and picks colours and icon by kind; once
 * the native handle exists it measures, places the alert above its final spot, subscribes to
 * window-follow and raise-order events, hooks the window procedure, shows without activation and
 * starts the slide-in. One 16 ms DispatcherTimer drives both slide-in and slide-out with
 * cubic-bezier easing, and the slide-out ends in Close, whose Closed handler removes the
 * subscriptions and notifies the layer coordinator. Position requests from Word windows are merged
 * through two interlocked flags, so at most one refresh loop is queued on the dispatcher at a
 * time.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Elsa.Lib;
using Elsa.Services.AddinServices;
using Elsa.Services.WindowLayer;
using Elsa.Windows;

namespace Elsa.Forms.Alert
{
    public partial class Alert : Window
    {
        /// <summary>
        /// Shared by every alert; the action button click runs its handlers through this catcher's
        /// RunAsync.
        /// </summary>
        private static readonly ExceptionCatcher ExCatcher = new();

        // Stack positioning - base values in points
        private const int AlertWidthPt = 480;
        /// <summary>
        /// Added to the Word window's top as pixels without any scaling.
        /// </summary>
        private const int BaseTopMarginPt = 10;
        /// <summary>
        /// Both offsets are multiplied by WordScale: the slide-in starts this far above the resting
        /// top, and the slide-out ends SlideOutOffsetPt above it.
        /// </summary>
        private const int SlideInOffsetPt = 16;
        private const int SlideOutOffsetPt = 8;

        // Alert internal dimension constants (in points)
        private const int BorderPaddingPt = 12;
        private const int LinkIconSizePt = 12;
        private const double TextDefaultFontSizePt = 14.0;
        private const int ActionButtonHeightPt = 24;
        private const int ActionButtonFontSizePt = 10;
        private const int IconContainerSizePt = 20;
        private const int IconSizePt = 15;
        private const int CloseButtonSizePt = 20;
        private const int CloseIconSizePt = 16;
        private const int CloseButtonMarginPt = 0;
        private const int IconSpacingPt = 4;
        private const int LinkIconSpacingPt = 4;

        // Corner radius constants
        private const int BorderCornerRadiusPt = 4;

        // Border element constants
        private const int BorderThicknessPt = 1;

        /// <summary>
        /// Lower bound for the window height; CalculateVerticalPaddings_ also uses it when the
        /// content measures smaller.
        /// </summary>
        private const int MinHeightPt = 45;

        // Animation durations
        private const int SlideInDurationMs = 250;
        private const int SlideOutLastingTimeMs = 200;

        // Win32 values
        private const uint GaRoot = 2;
        private const int DwmwaExtendedFrameBounds = 9;
        private const int SwShowNoActivate = 4;
        private const int WmMouseActivate = 0x0021;
        private const int WmDpiChanged = 0x02E0;
        private const int MaNoActivate = 3;
        private const uint SwpNoSizeNoMoveNoActivateNoOwnerZOrder = 0x0213;

        /// <summary>
        /// BeginClose reuses the timer from the slide-in when one exists, so one timer can serve
        /// both phases.
        /// </summary>
        private DispatcherTimer? dismissTimer_;        // Drives the slide-in and slide-out animations

        /// <summary>
        /// Set once and never cleared; while set, position refreshes, stack-offset updates and DPI
        /// handling all do nothing.
        /// </summary>
        private bool isDismissing_;      // Prevent double closure
        /// <summary>
        /// Remembered together with the next field so ApplySizing can rebuild the button content at
        /// new sizes.
        /// </summary>
        private string actionLabel_ = string.Empty;
        private bool actionLabelIsLink_ = false;
        /// <summary>
        /// Blocks a second run of the action handlers while the first one is still being awaited.
        /// </summary>
        private bool actionHandlerInProgress_;
        /// <summary>
        /// Root ancestor of the Word window, or the Word window itself when GetAncestor returns
        /// zero. It supplies the DPI, becomes the WPF owner and is matched against raise requests.
        /// </summary>
        private IntPtr ownerRootHandle_ = IntPtr.Zero;
        /// <summary>
        /// Handle passed to ShowOnWord; TryGetWindowRect_ reads its bounds before the root's.
        /// </summary>
        private IntPtr wordWindow_ = IntPtr.Zero;

        /// <summary>
        /// 1 while a refresh has been asked for and not yet started; cleared at the start of each
        /// loop pass.
        /// </summary>
        private int pendingRaise_;
        /// <summary>
        /// 1 while a refresh loop is queued or running; this keeps a second loop from being queued.
        /// </summary>
        private int raisingNow_;

        /// <summary>
        /// Last DPI read from the owner root. A change triggers a full rescale instead of a plain
        /// move.
        /// </summary>
        private int dpi_ = 96;
        /// <summary>
        /// Extra pixel offset from the top margin that places this alert lower in a stack.
        /// </summary>
        private int stackOffsetPx_;
        /// <summary>
        /// These four are WPF coordinates produced by UpdatePosition_ and read by the animation
        /// ticks.
        /// </summary>
        private double offscreenTop_;
        private double visibleTop_;
        private double dismissTargetTop_;
        private double alertLeft_;
        /// <summary>
        /// Pixel width (AlertWidthPt × WordScale), used only for horizontal centring.
        /// </summary>
        private double alertWidthPx_;
        /// <summary>
        /// WordScale divided by the window's WPF scale. With Word at 1.5 and the window at 1.25 it
        /// is 1.2, so 480 pt becomes 576 WPF units, which render as 720 px.
        /// </summary>
        private double dpiRatio_ = 1.0;
        /// <summary>
        /// WPF DPI scale of this window; pixel coordinates are divided by it to get WPF units.
        /// </summary>
        private double monitorScale_ = 1.0;
        /// <summary>
        /// Start time of the current animation phase; both phases compute progress from it.
        /// </summary>
        private DateTime animationStartedUtc_;
        /// <summary>
        /// Bounds used for placement. If no window bounds could be read, it holds the primary
        /// screen's working area.
        /// </summary>
        private Win32.RECT lastRelevantWindowRect_;

        private enum AlertAnimationPhase
        {
            SlideIn,
            SlideOut
        }

        /// <summary>
        /// Chooses which branch OnDismissTimerTick runs.
        /// </summary>
        private AlertAnimationPhase animationPhase_;
        /// <summary>
        /// Used only to skip refreshes when the bounds have not changed; it stays null until the
        /// first refresh or DPI change.
        /// </summary>
        private Win32.RECT? lastWindowRect_;

        /// <summary>
        /// Height in physical pixels, rounded up. For example, 60 WPF units at scale 1.25 give 75.
        /// </summary>
        public int StackHeight { get; private set; }

        // Word UI is sized through Word's DPI scale. Keep this separate from the monitor DPI used for stacking.
        public double WordScale { get; private set; } = 1.0;

        /// <summary>
        /// Static and shared by all alerts. Each alert subscribes OnRaiseOrder during
        /// initialization and unsubscribes when closed.
        /// </summary>
        public static event Action<IntPtr>? RequestRaiseZ;

        /// <summary>
        /// Raised after a full rescale so listeners can read the new StackHeight and WordScale.
        /// </summary>
        public event Action<Alert>? LayoutMetricsChanged;

        /// <summary>
        /// All subscribed handlers are awaited in turn by HandleActionRequested_.
        /// </summary>
        public event Func<Task>? ActionRequested;

        public Alert()
        {
            this.InitializeComponent();
            // The window starts transparent; the slide-in ticks raise the opacity to 1.
            Opacity = 0d;
            // Cleanup has to run on Closed because a static event and a service event still
            // reference this instance.
            Closed += DestroyTopLayer_;
        }

        // DPI scale of the given window relative to 96 DPI.
        private static double GetWindowScale(IntPtr wordHwnd)
        {
            // A DPI of 144 gives 1.5. A zero result or an exception falls back to 1.0.
            try
            {
                var dpi = Win32.GetDpiForWindow(wordHwnd);
                return dpi == 0 ? 1.0 : dpi / 96.0;
            }
            catch
            {
                return 1.0;
            }
        }

        /// <summary>
        /// Returns the raw DPI, falling back to 96 when the call returns zero or throws.
        /// </summary>
        private static int GetDpi(IntPtr hwnd)
        {
            try
            {
                var dpi = Win32.GetDpiForWindow(hwnd);
                return dpi > 0 ? dpi : 96;
            }
            catch
            {
                return 96;
            }
        }

        /// <summary>
        /// Returns WPF's horizontal DPI scale for the given window. UpdateScales_ uses it as the
        /// monitor scale, and non-positive values or exceptions give 1.0.
        /// </summary>
        private static double ComputeWordScale_(Window window)
        {
            try
            {
                var dpi = VisualTreeHelper.GetDpi(window);
                return dpi.DpiScaleX > 0 ? dpi.DpiScaleX : 1.0;
            }
            catch
            {
                return 1.0;
            }
        }

        /// <summary>
        /// Physical pixels to WPF units. For example, 1500 px at scale 1.25 gives 1200.
        /// </summary>
        private double ToDpiIndependent(double pixels)
        {
            return pixels / monitorScale_;
        }

        private void UpdateScales_()
        {
            // Without an owner root, Word's scale is taken as 1.0.
            var wordScale = ownerRootHandle_ == IntPtr.Zero ? 1.0 : GetWindowScale(ownerRootHandle_);
            var monitorScale = ComputeWordScale_(this);
            if (wordScale <= 0)
            {
                wordScale = 1.0;
            }

            if (monitorScale <= 0)
            {
                monitorScale = 1.0;
            }

            WordScale = wordScale;
            monitorScale_ = monitorScale;
            // dpiRatio_ must be updated before ApplySizing, because ResizeElement reads it for
            // every element size.
            dpiRatio_ = WordScale / monitorScale_;
            alertWidthPx_ = AlertWidthPt * WordScale;
            ApplySizing();
        }

        /// <summary>
        /// Updates the overlap offset for the stack of multiple visible alerts.
        /// </summary>
        /// <param name="stackOffsetPx">The vertical offset in pixels to apply to this alert, based on its position in the stack. 0 for the first alert, positive values for alerts lower in the stack.</param>
        public void UpdateStackOffsetPx(int stackOffsetPx)
        {
            // An unchanged offset returns early and avoids a redundant move.
            if (stackOffsetPx_ == stackOffsetPx)
            {
                return;
            }

            stackOffsetPx_ = stackOffsetPx;
            // The new offset is stored anyway, so the next placement picks it up once the alert is
            // visible.
            if (!IsVisible || isDismissing_)
            {
                return;
            }

            // Setting Left and Top must happen on the window's dispatcher thread, so calls from
            // other threads are queued there.
            if (Dispatcher.CheckAccess())
            {
                ApplyStackOffset_();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(ApplyStackOffset_));
            }
        }

        /// <summary>
        /// Moves using the last stored window bounds without reading them again.
        /// </summary>
        private void ApplyStackOffset_()
        {
            UpdatePosition_(offscreen: false);
        }

        // True closes at once without the slide-out animation.
        public void BeginClose(bool immediate)
        {
            // Repeated calls do nothing once dismissal has started.
            if (isDismissing_)
            {
                return;
            }

            isDismissing_ = true;
            if (immediate)
            {
                // Stopping the timer first keeps a pending tick from running on a closed window.
                dismissTimer_?.Stop();
                Close();
                return;
            }

            // The slide-out always interpolates from visibleTop_, even when it interrupts a
            // slide-in partway.
            animationPhase_ = AlertAnimationPhase.SlideOut;
            animationStartedUtc_ = DateTime.UtcNow;
            if (dismissTimer_ == null)
            {
                dismissTimer_ = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            }

            // Removing the handler before adding it keeps it attached only once, because
            // BeginSlideIn_ already subscribed it to a reused timer.
            dismissTimer_.Tick -= OnDismissTimerTick;
            dismissTimer_.Tick += OnDismissTimerTick;
            dismissTimer_.Start();
        }

        private void BtnDismiss_Click(object sender, RoutedEventArgs e)
        {
            BeginClose(immediate: false);
        }

        /// <param name="label">Text for the action button</param>
        /// <param name="isLink">true=hyperlink|false=text</param>
        private void SetActionButton_(string? label, bool isLink)
        {
            // Null becomes empty, and empty or whitespace-only labels hide the button.
            var normalized = label ?? string.Empty;

            actionLabel_ = normalized;
            actionLabelIsLink_ = isLink;

            if (string.IsNullOrWhiteSpace(normalized))
            {
                ActionButton.Visibility = Visibility.Collapsed;
                ActionButton.Content = null;
                return;
            }

            ActionButton.Visibility = Visibility.Visible;
            // Each rebuild re-enables the button and resets its opacity.
            SetActionButtonEnabled(true);

            // The text colour string is converted through BrushConverter and shared by the text
            // and the button foreground.
            var textBrush = (Brush)new BrushConverter().ConvertFrom(ToWord.M);
            ActionButton.Background = Brushes.Transparent;
            ActionButton.BorderThickness = new Thickness(0);
            ActionButton.Foreground = textBrush;
            ActionButton.Cursor = Cursors.Hand;

            // Link labels get text plus an icon; plain labels get a single TextBlock.
            ActionButton.Content = isLink
                ? (object)CreateLinkContent_(normalized, textBrush)
                : new TextBlock {
                    Text = normalized,
                    Foreground = textBrush,
                    VerticalAlignment = VerticalAlignment.Center,
                };
        }

        private FrameworkElement CreateLinkContent_(string? text, Brush brush)
        {
            // Both sizes go through ResizeElement, so the content built here uses the current
            // dpiRatio_; ApplySizing rebuilds it for that reason.
            var iconSize = ResizeElement(LinkIconSizePt);
            var iconSpacing = ResizeElement(LinkIconSpacingPt);

            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    new TextBlock
                    {
                        Text = text ?? string.Empty,
                        Foreground = brush,
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                    new System.Windows.Controls.Image
                    {
                        Source = AlertIcons.Link,
                        Width = iconSize,
                        Height = iconSize,
                        Margin = new Thickness(iconSpacing, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                },
            };
        }

        private async void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // The async void handler hands its work to the shared catcher, so exceptions go
            // through RunAsync instead of the dispatcher.
            await ExCatcher.RunAsync(ToWord.aCB, HandleActionRequested_, true, false);
        }

        /// <summary>
        /// Handles position changes of a Word window; only the windows this alert belongs to are considered.
        /// </summary>
        /// <param name="hwnd"></param>
        private void AddinServices_WindowFollowPositionChanged(int hwnd)
        {
            // Only the Word window and its root matter; events for other windows are ignored, and
            // so is everything once dismissal has begun.
            if (isDismissing_ || (hwnd != ownerRootHandle_.ToInt32() && hwnd != wordWindow_.ToInt32()))
            {
                return;
            }
            ProcessPendingRaise_();
        }

        private void ProcessPendingRaise_()
        {
            // Marks a request first, so a loop that is already running sees it on its next check.
            Interlocked.Exchange(ref pendingRaise_, 1);
            // If a loop is already queued or running, it will pick up the request, so nothing more
            // is queued.
            if (Interlocked.Exchange(ref raisingNow_, 1) == 1)
            {
                return;
            }

            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(ProcessRaiseLoop_));
            }
            catch
            {
                // If queuing fails, both flags are reset so a later request can queue again.
                Interlocked.Exchange(ref raisingNow_, 0);
                Interlocked.Exchange(ref pendingRaise_, 0);
            }
        }

        private void ProcessRaiseLoop_()
        {
            try
            {
                do
                {
                    // The flag is cleared before the refresh, so a request that arrives during
                    // RefreshPosition_ leads to another pass.
                    Interlocked.Exchange(ref pendingRaise_, 0);
                    RefreshPosition_();
                } while (Volatile.Read(ref pendingRaise_) != 0);
            }
            finally
            {
                // After clearing the running flag, a request may have set pending between the
                // loop's last check and this point and then returned early. The compare-exchange
                // requeues once so that request is not lost.
                Interlocked.Exchange(ref raisingNow_, 0);
                if (Volatile.Read(ref pendingRaise_) == 1 && Interlocked.Exchange(ref raisingNow_, 1) == 0)
                {
                    try
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(ProcessRaiseLoop_));
                    }
                    catch
                    {
                        // Only the running flag is reset here; pending stays set so the next event
                        // retries.
                        Interlocked.Exchange(ref raisingNow_, 0);
                    }
                }
            }
        }

        private void RefreshPosition_()
        {
            // Dismissal fixes the position so the slide-out is not disturbed.
            if (isDismissing_)
            {
                return;
            }

            // If the owner root is gone, the alert has nothing to follow and closes without
            // animation.
            if (ownerRootHandle_ == IntPtr.Zero || !Win32.IsWindow(ownerRootHandle_))
            {
                BeginClose(immediate: true);
                return;
            }

            if (!TryGetWindowRect_(out var r))
            {
                return;
            }

            // Unchanged bounds skip the DPI read and the move.
            if (lastWindowRect_.HasValue && SameRect(lastWindowRect_.Value, r))
            {
                return;
            }

            lastWindowRect_ = r;
            lastRelevantWindowRect_ = r;

            var dpiNow = GetDpi(ownerRootHandle_);
            // A DPI change needs new element sizes and a new measure, not only a move.
            if (dpiNow != dpi_)
            {
                dpi_ = dpiNow;
                RecalculateGeometry_(offscreen: false);
                return;
            }

            UpdatePosition_(offscreen: false);
        }

        /// <summary>
        /// Field-by-field comparison of all four edges.
        /// </summary>
        private static bool SameRect(Win32.RECT first, Win32.RECT second)
        {
            return first.Left == second.Left && first.Top == second.Top && first.Right == second.Right && first.Bottom == second.Bottom;
        }

        /// <summary>
        /// A zero handle raises every alert; see OnRaiseOrder.
        /// </summary>
        public static void RequestRaiseZNow(IntPtr parentRootHandle)
        {
            RequestRaiseZ?.Invoke(parentRootHandle);
        }

        /// <summary>
        /// The Word window is tried first, then the root; false only if both are missing or both
        /// reads fail.
        /// </summary>
        private bool TryGetWindowRect_(out Win32.RECT rect)
        {
            if (wordWindow_ != IntPtr.Zero && TryGetWindowBounds(wordWindow_, out rect))
            {
                return true;
            }

            if (ownerRootHandle_ != IntPtr.Zero && TryGetWindowBounds(ownerRootHandle_, out rect))
            {
                return true;
            }

            rect = default;
            return false;
        }

        /// <summary>
        /// Each call creates a new timer that starts in the slide-in phase.
        /// </summary>
        private void BeginSlideIn_()
        {
            animationPhase_ = AlertAnimationPhase.SlideIn;
            animationStartedUtc_ = DateTime.UtcNow;
            dismissTimer_ = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            dismissTimer_.Tick += OnDismissTimerTick;
            dismissTimer_.Start();
        }

        private void OnDismissTimerTick(object? sender, EventArgs e)
        {
            if (animationPhase_ == AlertAnimationPhase.SlideIn)
            {
                // At 125 ms the raw progress is 0.5 before easing.
                var elapsedMilliseconds = (DateTime.UtcNow - animationStartedUtc_).TotalMilliseconds;
                if (elapsedMilliseconds <= SlideInDurationMs)
                {
                    var progress = EaseOutExpo(Math.Min(1.0, elapsedMilliseconds / SlideInDurationMs));
                    Top = Lerp(offscreenTop_, visibleTop_, progress);
                    Opacity = progress;
                    return;
                }

                // Past the duration, the last tick snaps to exact final values so rounding leaves
                // no gap.
                Top = visibleTop_;
                Opacity = 1d;
                dismissTimer_?.Stop();
                return;
            }

            // The slide-out moves up from visibleTop_ to dismissTargetTop_ while opacity falls
            // from 1 to 0, then closes.
            var dismissElapsedMilliseconds = (DateTime.UtcNow - animationStartedUtc_).TotalMilliseconds;
            if (dismissElapsedMilliseconds <= SlideOutLastingTimeMs)
            {
                var progress = EaseInExpo(Math.Min(1.0, dismissElapsedMilliseconds / SlideOutLastingTimeMs));
                Top = Lerp(visibleTop_, dismissTargetTop_, progress);
                Opacity = 1d - progress;
                return;
            }

            dismissTimer_?.Stop();
            Close();
        }

        private nint WindowProc_(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            // Keep the alert from taking activation away from Word when clicked.
            if (msg == WmMouseActivate)
            {
                // Marking the message handled and returning MaNoActivate answers WM_MOUSEACTIVATE
                // without activating the window.
                handled = true;
                return new IntPtr(MaNoActivate);
            }

            // Recompute scale and position once the DPI of the monitor changes.
            if (msg == WmDpiChanged)
            {
                // The hook only queues the rescale at Render priority; the work runs after the
                // message returns.
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(OnDpiChanged_));
            }

            // Other messages return zero with handled left false, so WPF processes them as usual.
            return IntPtr.Zero;
        }

        private void OnRaiseOrder(IntPtr parentRoot)
        {
            // A zero root means a broadcast; otherwise only alerts owned by that root raise
            // themselves.
            if (parentRoot == IntPtr.Zero)
            {
                RaiseOwnZOrder_();
                return;
            }

            if (ownerRootHandle_ != IntPtr.Zero && ownerRootHandle_ == parentRoot)
            {
                RaiseOwnZOrder_();
            }
        }

        private void RaiseOwnZOrder_()
        {
            // Before SourceInitialized no native handle exists, so nothing is done.
            var selfHandle = new WindowInteropHelper(this).Handle;
            if (selfHandle == IntPtr.Zero)
            {
                return;
            }

            // HWND_TOP
            Win32.SetWindowPos(
                selfHandle,
                IntPtr.Zero,
                0,
                0,
                0,
                0,
                SwpNoSizeNoMoveNoActivateNoOwnerZOrder);
        }

        private static double Lerp(double start, double end, double progress)
        {
            // For example, start 100, end 120 and progress 0.25 give 105.
            return start + (end - start) * progress;
        }

        private static double EaseOutExpo(double progress)
        {
            // A curve that rises quickly at first, used for the slide-in.
            return CubicBezierApprox(
                controlX1: 0.19, controlY1: 1.0,
                controlX2: 0.22, controlY2: 1.0,
                progress);
        }

        private static double EaseInExpo(double progress)
        {
            // A curve that starts slowly and speeds up, used for the slide-out.
            return CubicBezierApprox(
                controlX1: 0.95, controlY1: 0.05,
                controlX2: 0.795, controlY2: 0.035,
                progress);
        }

        /// <summary>
        /// Approximates a cubic-bezier easing value for the given time progress [0, 1].
        /// Solves x(t) = 3*(1-t)²*t*c1x + 3*(1-t)*t²*c2x + t³ = progress using binary
        /// root-finding, then evaluates y at that t. Mirrors the CSS cubic-bezier() model.
        /// </summary>
        private static double CubicBezierApprox(
            double controlX1, double controlY1,
            double controlX2, double controlY2,
            double progress)
        {
            // Binary search for t such that x(t) ≈ progress
            var lo = 0.0;
            var hi = 1.0;
            // Twenty halvings shrink the interval to about one millionth. This works because x(t)
            // only grows with t when both x control points lie in [0, 1], as at both call sites.
            for (var i = 0; i < 20; i++)
            {
                var mid = (lo + hi) * 0.5;
                if (BezierAxis(controlX1, controlX2, mid) < progress)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }

            var t = (lo + hi) * 0.5;
            // The midpoint of the final interval is used as t.
            return BezierAxis(controlY1, controlY2, t);
        }

        private static double BezierAxis(double p1, double p2, double t)
        {
            var u = 1.0 - t;
            // One coordinate of a cubic Bezier from 0 to 1. For example, t = 0.5 with p1 = 0.19
            // and p2 = 0.22 gives 0.07125 + 0.0825 + 0.125 = 0.27875.
            return 3.0 * u * u * t * p1 + 3.0 * u * t * t * p2 + t * t * t;
        }

        private static bool TryGetWindowBounds(nint hwnd, out Win32.RECT rect)
        {
            try
            {
                // Asks DWM for the extended frame bounds first; a zero result means success.
                if (Win32.DwmGetWindowAttribute(hwnd, DwmwaExtendedFrameBounds, out rect,
                        Marshal.SizeOf<Win32.RECT>()) == 0)
                {
                    return true;
                }
            }
            catch
            {
                // Fall back to standard window bounds.
            }

            // On a nonzero result or an exception, the plain GetWindowRect result is returned.
            return Win32.GetWindowRect(hwnd, out rect);
        }

        private void DestroyTopLayer_(object? sender, System.EventArgs ea)
        {
            // Without this, the static event would keep referencing the closed alert and keep
            // raising it.
            RequestRaiseZ -= OnRaiseOrder;
            // Unsubscribe from the push event to prevent memory leaks.
            AddinServices.WindowFollowPositionChanged -= AddinServices_WindowFollowPositionChanged;

            // Notify the coordinator so the schedule can recompute and lift the host again.
            if (ownerRootHandle_ != IntPtr.Zero)
            {
                // Runs only when a root is known, matching the notification sent at startup.
                WindowLayerCoordinator.NotifyStartupGuideChanged(ownerRootHandle_);
            }
        }

        #region WPF sizing and placement

        /// <summary>
        /// Converts a size in points to WPF units using the ratio between the Word scale and the monitor scale.
        /// </summary>
        /// <param name="sizePt"></param>
        /// <returns></returns>
        private double ResizeElement(double sizePt)
        {
            // For example, 12 pt at a ratio of 1.2 gives 14.4 WPF units.
            return sizePt * dpiRatio_;
        }

        /// <summary>
        /// Applies the scaled sizes to the window and its elements.
        /// </summary>
        private void ApplySizing()
        {
            // Width, MinWidth and MaxWidth are all the same value, so only the height follows the
            // content.
            var width = ResizeElement(AlertWidthPt);

            Width = width;
            MinWidth = width;
            MaxWidth = width;

            LayoutPanel.Width = width;
            LayoutPanel.Margin = new Thickness(0);
            LayoutPanel.CornerRadius = new CornerRadius(ResizeElement(BorderCornerRadiusPt));
            LayoutPanel.BorderThickness = new Thickness(ResizeElement(BorderThicknessPt));
            LayoutPanel.Padding = new Thickness(ResizeElement(BorderPaddingPt), ResizeElement(BorderPaddingPt), ResizeElement(BorderPaddingPt), ResizeElement(BorderPaddingPt));

            // Icon configuration
            IconContainerBorder.Margin = new Thickness(0, 0, ResizeElement(IconSpacingPt), 0);
            IconContainerBorder.Width  = ResizeElement(IconContainerSizePt);
            IconContainerBorder.Height = ResizeElement(IconContainerSizePt);
            IconImage.Width  = ResizeElement(IconSizePt);
            IconImage.Height = ResizeElement(IconSizePt);

            // Close button
            CloseButton.Width  = ResizeElement(CloseButtonSizePt);
            CloseButton.Height = ResizeElement(CloseButtonSizePt);
            CloseButton.Margin = new Thickness(ResizeElement(CloseButtonMarginPt), 0, 0, 0);
            CloseIcon.Width  = ResizeElement(CloseIconSizePt);
            CloseIcon.Height = ResizeElement(CloseIconSizePt);

            MinHeight = ResizeElement(MinHeightPt);

            // Set font configurations
            MessageText.FontSize  = ResizeElement(TextDefaultFontSizePt);
            ActionButton.Height   = ResizeElement(ActionButtonHeightPt);
            ActionButton.MinWidth = 0;
            ActionButton.Padding  = new Thickness(0);
            ActionButton.FontSize = ResizeElement(ActionButtonFontSizePt);
            ActionButton.FontWeight = FontWeights.Bold;
            ActionButton.FontFamily = MessageText.FontFamily;

            // Rebuild the action content so it picks up the new sizes
            if (!string.IsNullOrWhiteSpace(actionLabel_))
            {
                SetActionButton_(actionLabel_, actionLabelIsLink_);
            }
        }

        /// <summary>
        /// Measures the alert, updates the stack height and positions the window.
        /// </summary>
        /// <param name="offscreen">true places the alert at its slide-in start position</param>
        private void CalculateVerticalPaddings_(bool offscreen)
        {
            // Measuring with an unbounded height at the fixed width finds the natural height;
            // Arrange and UpdateLayout make sure DesiredSize is current.
            Measure(new System.Windows.Size(Width, double.PositiveInfinity));
            Arrange(new Rect(0, 0, Width, DesiredSize.Height));
            UpdateLayout();

            var desiredHeightDip = Math.Max(DesiredSize.Height, MinHeight);
            // The result is converted to physical pixels for StackHeight, e.g. 50 units at scale
            // 1.5 give 75.
            StackHeight = (int)Math.Ceiling(desiredHeightDip * monitorScale_);

            UpdatePosition_(offscreen);
        }

        /// <summary>
        /// Centers the alert horizontally over the Word window and places it below its top edge.
        /// </summary>
        /// <param name="offscreen">true places the alert at its slide-in start position</param>
        private void UpdatePosition_(bool offscreen)
        {
            double topMarginPx = BaseTopMarginPt;
            var slideInOffsetPx = SlideInOffsetPt * WordScale;
            var slideOutOffsetPx = SlideOutOffsetPt * WordScale;

            // Pixel example: Word from 100 to 1900 with a 720 px alert gives left = 100 + (1800 −
            // 720) × 0.5 = 640.
            var windowWidth = lastRelevantWindowRect_.Right - lastRelevantWindowRect_.Left;
            var centeredLeft = lastRelevantWindowRect_.Left + (windowWidth - alertWidthPx_) * 0.5;
            // Top, margin and stack offset are all in pixels; they become WPF units only after the
            // three tops below are derived.
            var topOffsetWord = lastRelevantWindowRect_.Top + topMarginPx + stackOffsetPx_;
            var offscreenTopWord = topOffsetWord - slideInOffsetPx;
            var dismissTopWord = topOffsetWord - slideOutOffsetPx;

            alertLeft_ = ToDpiIndependent(centeredLeft);
            visibleTop_ = ToDpiIndependent(topOffsetWord);
            offscreenTop_ = ToDpiIndependent(offscreenTopWord);
            dismissTargetTop_ = ToDpiIndependent(dismissTopWord);

            Left = alertLeft_;
            // Offscreen placement is used once, at startup, as the slide-in's starting point.
            Top  = offscreen ? offscreenTop_ : visibleTop_;
        }

        /// <summary>
        /// Rescales, resizes and repositions the alert.
        /// </summary>
        private void RecalculateGeometry_(bool offscreen)
        {
            // Scales must be refreshed before measuring, since the measure depends on the element
            // sizes they set.
            UpdateScales_();
            CalculateVerticalPaddings_(offscreen);

            LayoutMetricsChanged?.Invoke(this);
        }

        #endregion

        #region Alert activation and positioning

        public static Alert ShowOnWord(
            IntPtr wordHwnd,
            string message,
            AlertKind kind,
            string actionLabel = "",
            bool isLinkAction = false,
            int stackOffsetPx = 0)
        {
            var w = new Alert();
            // GetAncestor returning zero makes the Word window its own root.
            var ownerRoot = Win32.GetAncestor(wordHwnd, GaRoot);
            if (ownerRoot == IntPtr.Zero)
            {
                ownerRoot = wordHwnd;
            }

            w.wordWindow_ = wordHwnd;
            w.ownerRootHandle_ = ownerRoot;
            w.dpi_ = GetDpi(ownerRoot);

            // Kinds other than these two keep the XAML defaults for colour and icon.
            switch (kind)
            {
                case AlertKind.Default:
                    w.LayoutPanel.Background  = (Brush?)new BrushConverter().ConvertFrom(ToWord.N);
                    w.LayoutPanel.BorderBrush = (Brush?)new BrushConverter().ConvertFrom(ToWord.NM);
                    w.MessageText.Foreground  = (Brush?)new BrushConverter().ConvertFrom(ToWord.NN);
                    w.IconImage.Source        = AlertIcons.Info;
                    break;
                case AlertKind.Warning:
                    w.LayoutPanel.Background  = (Brush?)new BrushConverter().ConvertFrom(ToWord.Nn);
                    w.LayoutPanel.BorderBrush = (Brush?)new BrushConverter().ConvertFrom(ToWord.NO);
                    w.MessageText.Foreground  = (Brush?)new BrushConverter().ConvertFrom(ToWord.No);
                    w.IconImage.Source        = AlertIcons.Warning;
                    break;
            }
            w.CloseIcon.Source  = AlertIcons.Close;
            w.MessageText.Text  = message;
            w.SetActionButton_(actionLabel, isLinkAction);
            // If neither window's bounds can be read, the alert centres on the primary screen's
            // working area.
            if (!w.TryGetWindowRect_(out w.lastRelevantWindowRect_))
            {
                // Fallback
                var area = global::System.Windows.Forms.Screen.PrimaryScreen!.WorkingArea;
                w.lastRelevantWindowRect_ = new Win32.RECT { Left = area.Left, Top = area.Top, Right = area.Right, Bottom = area.Bottom };
            }

            // Preliminary values so the fields are set before the native handle exists;
            // SourceInitialized computes them again.
            w.WordScale = GetWindowScale(ownerRoot);
            w.stackOffsetPx_ = stackOffsetPx;
            w.alertWidthPx_ = AlertWidthPt * w.WordScale;

            // Initial positioning
            w.SourceInitialized += (_, _) =>
            {
                try
                {
                    // Bounds are read again because they may have changed since the constructor
                    // read them.
                    if (w.TryGetWindowRect_(out var r))
                        w.lastRelevantWindowRect_ = r;

                    w.UpdateScales_();

                    // Starts above the resting top, ready for the slide-in.
                    w.CalculateVerticalPaddings_(offscreen: true);
                    var selfHandle = new WindowInteropHelper(w).Handle;

                    // Makes the Word root the native owner of the alert; failures are ignored.
                    try { new WindowInteropHelper(w) { Owner = ownerRoot }; } catch (Exception) { }

                    AddinServices.WindowFollowPositionChanged += w.AddinServices_WindowFollowPositionChanged;
                    RequestRaiseZ += w.OnRaiseOrder;

                    var src = HwndSource.FromHwnd(selfHandle);
                    src?.AddHook(w.WindowProc_);

                    // Shows the window without activating it, so Word keeps focus.
                    Win32.ShowWindow(selfHandle, SwShowNoActivate);

                    w.BeginSlideIn_();
                    if (w.ownerRootHandle_ != IntPtr.Zero)
                    {
                        WindowLayerCoordinator.NotifyStartupGuideChanged(w.ownerRootHandle_);
                    }
                }
                catch (Exception) { }
            };

            // Show creates the handle, which fires SourceInitialized and runs the setup above.
            w.Show();

            return w;
        }

        public void SetActionButtonEnabled(bool enabled)
        {
            ActionButton.IsEnabled = enabled;
            // Disabled buttons are dimmed to 60% opacity.
            ActionButton.Opacity   = enabled ? 1.0 : 0.6;
        }

        // Runs the subscribed action handlers one after another.
        private async Task HandleActionRequested_()
        {
            // A snapshot, so handlers added or removed during the run do not affect this call.
            var actionHandler = ActionRequested;
            if (actionHandlerInProgress_ || actionHandler == null)
            {
                return;
            }

            actionHandlerInProgress_ = true;
            SetActionButtonEnabled(false);
            try
            {
                var handlers = actionHandler.GetInvocationList();
                foreach (var d in handlers)
                {
                    // Handlers are awaited one after another. An exception stops the remaining
                    // ones and is swallowed by the empty catch.
                    await ((Func<Task>)d).Invoke();
                }
            }
            catch (System.Exception)
            {}
            finally
            {
                actionHandlerInProgress_ = false;
                // The button is re-enabled only while the window is still visible.
                if (IsVisible)
                {
                    SetActionButtonEnabled(true);
                }
            }
        }

        private void OnDpiChanged_()
        {
            if (isDismissing_)
            {
                return;
            }

            // Unlike RefreshPosition_, no rect comparison is made: a DPI change always forces a
            // full rescale.
            if (!TryGetWindowRect_(out var r))
            {
                return;
            }

            lastWindowRect_ = r;
            lastRelevantWindowRect_ = r;
            dpi_ = GetDpi(ownerRootHandle_);
            RecalculateGeometry_(offscreen: false);
        }

        #endregion
    }

    /// <summary>
    /// Only these two values have colour and icon branches in ShowOnWord.
    /// </summary>
    public enum AlertKind
    {
        Default = 0,
        Warning = 1,
    }
}
