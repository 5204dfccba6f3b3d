/*
 * Keeps a separate WPF host window with a horizontal menu at the top-right of a Word editor pane
 * and lets the user drag it. Position-change events from AddinServices are filtered by window
 * handle and skipped while dragging or after disposal. The rest feed a coalescing reset loop on
 * the dispatcher, which moves the host window with SetWindowPos and clamps it to the monitor
 * working area. Pressing the drag thumb runs DragMove and then gives foreground and focus back to
 * Word. Hovering a button with sub-items places the popup right-aligned under it, and leaving
 * clears the selection after a cancellable 100 ms delay.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Elsa.Forms.VerticalMenu;
using Elsa.Lib;
using Elsa.Services.AddinServices;
using Elsa.Windows;

using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Elsa.Forms.HorizontalMenu
{
    public partial class HorizontalMenuControl : UserControl, IDisposable
    {
        /// <summary>
        /// Scale applied to tooltip content in ToolTip_OnOpened; SetDipFactor replaces non-positive
        /// values with 1.0.
        /// </summary>
        private double _dipFactor = 1.0;

        private readonly Window hostWindow;
        private readonly IntPtr wordEditorHandle;
        private readonly IntPtr wordWindowHandle;
        /// <summary>
        /// Cancellation source for the pending close delay; entering a menu button with sub-items
        /// or the reset button cancels it, so the selection and popup stay.
        /// </summary>
        private CancellationTokenSource _leaveMenuCts;
        private Button _currentMenuButton;
        private bool _disposed;
        /// <summary>
        /// Set to 1 by every reset request and cleared at the start of each pass, so a request that
        /// arrives during a pass causes exactly one more pass.
        /// </summary>
        private int _pendingReset;   // 0/1
        /// <summary>
        /// Keeps at most one RunResetLoop queued or running; only the caller that flips it from 0
        /// to 1 schedules the loop.
        /// </summary>
        private int _resetLoopRunning; // 0/1
        /// <summary>
        /// True from the drag thumb press until WM_EXITSIZEMOVE or mouse-up; while true,
        /// follow-position events are dropped so the reset does not fight the user's drag.
        /// </summary>
        public bool IsDragging { get; private set; } = false;

        private static readonly ExceptionCatcher ExceptionCatcher = new ExceptionCatcher();
        
        public HorizontalMenuControl(HorizontalMenuViewModel viewModel, Window hostWindow, IntPtr wordEditorHandle, IntPtr wordWindowHandle)
        {
            InitializeComponent();

            DataContext = viewModel;

            // The popup recomputes its offsets once it opens, because only then is its child laid
            // out.
            this.MenuPopup.Opened += this.OnMenuPopupOpened;

            this.hostWindow = hostWindow;
            this.wordEditorHandle = wordEditorHandle;
            this.wordWindowHandle = wordWindowHandle;
            
            this.DragThumb.PreviewMouseLeftButtonDown += OnResetBtnMouseDown;
            this.DragThumb.PreviewMouseLeftButtonUp += ResetBtn_OnMouseLeftButtonUp;

            // The message hook needs an HWND, which exists only once SourceInitialized fires.
            hostWindow.SourceInitialized += (_, __) =>
            {
                var source = PresentationSource.FromVisual(hostWindow) as HwndSource;
                source?.AddHook(WndProc);
            };

            // Unsubscribed in Dispose; without Dispose the handler stays attached.
            AddinServices.WindowFollowPositionChanged += OnWindowFollowPositionChanged;
        }

        // ExitSizeMove
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The hook watches only WM_EXITSIZEMOVE, sent when the modal move loop started by
            // DragMove ends. It never sets handled, so every message continues to the normal
            // window procedure.
            const int WM_EXITSIZEMOVE = 0x0232;
            if (msg == WM_EXITSIZEMOVE)
            {
                IsDragging = false;
            }

            return IntPtr.Zero;
        }

        private void OnWindowFollowPositionChanged(int builtInEditorHandleValue)
        {
            if (_disposed)
                return;

            if (IsDragging)
                return;

            // The event carries a window handle as an int; events for any other Word window are
            // ignored.
            if (builtInEditorHandleValue != wordWindowHandle.ToInt32())
                return;

            RequestReset();
        }

        /// <summary>
        /// Pending is set before the running flag is checked, so a loop already in its finally
        /// block sees the request and reschedules itself.
        /// </summary>
        private void RequestReset()
        {
            // 최신 요청임을 표시
            Interlocked.Exchange(ref _pendingReset, 1);

            // 이미 루프가 돌아가는 중이면 이 요청은 루프가 이어서 처리
            if (Interlocked.Exchange(ref _resetLoopRunning, 1) == 1)
                return;

            try
            {
                // Render 우선순위로 올려서 창 이동과 경쟁 최소화
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(RunResetLoop));
            }
            catch
            {
                // If scheduling throws, both flags are cleared so later requests can schedule
                // again instead of finding the loop marked as running forever.
                Interlocked.Exchange(ref _resetLoopRunning, 0);
                Interlocked.Exchange(ref _pendingReset, 0);
            }
        }

        /// <summary>
        /// Runs on the UI thread. Example: two events arrive during one ResetToDefaultPosition
        /// call; both just set pending to 1, so the loop runs one more pass, not two.
        /// </summary>
        private void RunResetLoop()
        {
            try
            {
                while (true)
                {
                    // 요청을 이번 패스에서 소비
                    Interlocked.Exchange(ref _pendingReset, 0);

                    ResetToDefaultPosition();

                    // 계산/이동 도중에 새 요청이 들어왔으면 한 번 더 수행
                    if (Volatile.Read(ref _pendingReset) == 0)
                        break;
                }
            }
            finally
            {
                // Running is cleared before pending is checked again. This catches a request that
                // saw running as 1 and returned just after the loop's last check.
                Interlocked.Exchange(ref _resetLoopRunning, 0);

                // 루프 종료 직후 새 요청이 있으면 다시 시작
                if (Volatile.Read(ref _pendingReset) == 1)
                {
                    // The exchange stops a double schedule if a new RequestReset already claimed
                    // the running flag.
                    if (Interlocked.Exchange(ref _resetLoopRunning, 1) == 0)
                    {
                        try
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(RunResetLoop));
                        }
                        catch
                        {
                            Interlocked.Exchange(ref _resetLoopRunning, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Buttons whose item has no sub-items leave the popup and selection untouched. The item
        /// comes from Tag first, then DataContext.
        /// </summary>
        private void OnMenuButtonMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Button btn)
            {
                var mi = btn.Tag as MenuItemViewModel ?? btn.DataContext as MenuItemViewModel;
                if (mi == null)
                    return;

                if (mi.SubItems == null || mi.SubItems.Count == 0)
                    return;

                _leaveMenuCts?.Cancel();
                var nextAnchor = ResolveMenuItemAnchor(btn);
                // PlacementTarget is cleared and AbsolutePoint used, so the offsets below are
                // screen coordinates. If the resolved anchor is not a Button, the hovered button
                // is kept for OnMenuPopupOpened.
                _currentMenuButton = nextAnchor as Button ?? btn;
                this.MenuPopup.Placement = PlacementMode.AbsolutePoint;
                this.MenuPopup.PlacementTarget = null;

                double childWidth = 0;
                if (MenuPopup.Child is FrameworkElement popupRoot)
                {
                    // Measuring with infinite space gives the popup's natural width before it is
                    // shown.
                    popupRoot.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    childWidth = popupRoot.DesiredSize.Width;
                }

                // 오른쪽 정렬되도록 다시 offset 설정
                var anchorRight = nextAnchor.PointToScreen(new Point(nextAnchor.ActualWidth, nextAnchor.ActualHeight));
                // Right-aligns the popup under the anchor; e.g. anchor right edge at screen x 500
                // and child width 180 give HorizontalOffset 320.
                this.MenuPopup.HorizontalOffset = anchorRight.X - childWidth;
                this.MenuPopup.VerticalOffset = anchorRight.Y;
                
                // 메뉴 선택 상태 변경
                if (DataContext is HorizontalMenuViewModel horizontalMenuViewModel)
                {
                    horizontalMenuViewModel.SelectedMenuItem = mi;
                }
            }
        }

        /// <summary>
        /// The walk starts at the parent, so the child itself is never returned; null means no
        /// ancestor of type T.
        /// </summary>
        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                var parent = VisualTreeHelper.GetParent(child);
                if (parent is T typedParent)
                    return typedParent;
                child = parent;
            }
            return null;
        }
        
        /// <summary>
        /// Uses the template's ItemVisual element as the anchor only when SelectedItemBackground
        /// exists and is visible; in every other case it returns the element passed in.
        /// </summary>
        private FrameworkElement ResolveMenuItemAnchor(FrameworkElement fallback)
        {
            // 상위(ListBoxItem) -> ControlTemplate 트리(ContentPresenter)까지 찾기
            var contentPresenter = FindVisualParent<ContentPresenter>(fallback);
            var template = contentPresenter?.ContentTemplate;
            if (contentPresenter == null || template == null)
                return fallback;

            // DataTemplate 내부의 x:Name 컨트롤을 템플릿 루트에서 찾기
            var visual = template.FindName("ItemVisual", contentPresenter) as FrameworkElement;
            var bg = template.FindName("SelectedItemBackground", contentPresenter) as FrameworkElement;

            // 선택 배경이 Visible이면 배경을 기준으로 팝업
            if (bg != null && bg.Visibility == Visibility.Visible && visual != null)
                return visual;

            return fallback;
        }
        
        private void ResetBtn_OnMouseEnter(object sender, MouseEventArgs e)
        {
            _leaveMenuCts?.Cancel();
        }

        private async void MenuItemButton_OnLeave(object sender, MouseEventArgs e)
        {
            await ExceptionCatcher.RunAsync(nameof(MenuItemButton_OnLeave), CloseMenuAfterDelayAsync, true, false);
        }

        private async Task CloseMenuAfterDelayAsync()
        {
            // The previous timer is swapped out, cancelled and disposed, so only the most recent
            // leave can clear the selection.
            var previousCts = Interlocked.Exchange(ref _leaveMenuCts, null);
            if (previousCts != null)
            {
                try
                {
                    previousCts.Cancel();
                }
                catch (Exception)
                {
                }
                finally
                {
                    try
                    {
                        previousCts.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            var cts = new CancellationTokenSource();
            _leaveMenuCts = cts;

            try
            {
                // If the pointer re-enters a menu button or the reset button within 100 ms, Cancel
                // raises OperationCanceledException, which is swallowed and leaves the selection
                // as is.
                await Task.Delay(100, cts.Token);
                if (DataContext is HorizontalMenuViewModel vm)
                    vm.SelectedMenuItem = null; // 팝업 닫힘
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Disposes only if the field still holds this source; a newer leave that replaced
                // it has already cancelled and disposed this one.
                if (Interlocked.CompareExchange(ref _leaveMenuCts, null, cts) == cts)
                {
                    try
                    {
                        cts.Cancel();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        try
                        {
                            cts.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the right-aligned placement using ActualWidth after UpdateLayout; it does
        /// nothing until a menu button has been hovered.
        /// </summary>
        private void OnMenuPopupOpened(object sender, EventArgs e)
        {
            if (this._currentMenuButton == null)
                return;

            this.MenuPopup.Placement = PlacementMode.AbsolutePoint;
            this.MenuPopup.PlacementTarget = null;

            if (MenuPopup.Child is FrameworkElement fe)
                fe.UpdateLayout();

            var childWidth = (MenuPopup.Child as FrameworkElement)?.ActualWidth ?? 0;
            var point = _currentMenuButton.PointToScreen(new Point(_currentMenuButton.ActualWidth, _currentMenuButton.ActualHeight));
            this.MenuPopup.HorizontalOffset = point.X - childWidth;   // 오른쪽 끝 정렬
            this.MenuPopup.VerticalOffset = point.Y;     // 아래로 펼쳐짐
        }

        private void ResetBtn_OnDrop(object sender, MouseEventArgs e)
        {
            if (DataContext is HorizontalMenuViewModel vm)
                vm.SelectedMenuItem = null;
        }

        /// <summary>
        /// When the UI thread differs from the Word window's thread, the two input queues are
        /// attached so that SetForegroundWindow, SetActiveWindow and SetFocus act across threads.
        /// They are detached in finally only if attaching succeeded.
        /// </summary>
        private void bringDocumentToFrontHorizontalMenu()
        {
            try
            {
                IntPtr edit = wordEditorHandle;
                IntPtr top = wordWindowHandle;

                uint uiThread = Win32.GetCurrentThreadId();
                uint targetThread =
                    Win32.GetWindowThreadProcessId(top, out uint pid);

                bool attached = false;
                if (uiThread != targetThread)
                    attached = Win32.AttachThreadInput(uiThread, targetThread, true);

                try
                {
                    Win32.SetForegroundWindow(top);
                    Win32.SetActiveWindow(top);
                    // 실제 UIA 탐색 대상은 내부 RichEdit에 포커스를 둬야 잡히는 경우가 많음
                    Win32.SetFocus(edit);
                }
                finally
                {
                    if (attached) Win32.AttachThreadInput(uiThread, targetThread, false);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// DragMove runs a modal move loop until the button is released; afterwards focus goes back
        /// to the Word editor. Any exception, including one from DragMove, is caught by the outer
        /// catch.
        /// </summary>
        private void OnResetBtnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var window = hostWindow;
                if (window != null)
                {
                    IsDragging = true;

                    try
                    {
                        window.DragMove();
                    }
                    finally
                    {
                        // 앞으로 가져오기
                        bringDocumentToFrontHorizontalMenu();
                    }
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Backup path that clears the drag flag if WM_EXITSIZEMOVE did not already.
        /// </summary>
        private void ResetBtn_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsDragging)
                    return;

                IsDragging = false;     
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Hides the host window while Word is minimized. Example: editor Right 1900 and Top 100
        /// with a 300 by 40 popup give x 1590 and y 110.
        /// </summary>
        public void ResetToDefaultPosition()
        {
            // 최소화일 때는 예외처리
            if (Win32.IsIconic(wordWindowHandle))
            {
                hostWindow.Hide();
                return;
            }    
            
            try
            {
                // 호스트 윈도우(핸들이 유효한 Window)가 필요
                var window = this.hostWindow;
                if (window == null)
                    return;

                // 편집기 클라이언트 영역 (Document / Word Document ~ 편집기 Pane)
                if (!Win32.GetWindowRect(wordEditorHandle, out Win32.RECT editor))
                    return;

                // 문서 영역 우측 상단으로 부착되는 Popup Window 핸들
                IntPtr popupHwnd = new WindowInteropHelper(window).Handle;
                if (popupHwnd == IntPtr.Zero)
                    return;

                int popW, popH;
                // GetWindowRect gives device pixels. The fallback converts WPF units by DPI/96,
                // e.g. ActualWidth 200 at 144 dpi becomes 300.
                if (Win32.GetWindowRect(popupHwnd, out Win32.RECT cur))
                {
                    popW = cur.Right - cur.Left;
                    popH = cur.Bottom - cur.Top;
                }
                else
                {
                    // fallback: ActualWidth/Height
                    int dpi = Win32.GetDpiForWindow(popupHwnd);
                    if (dpi <= 0) dpi = 96;
                    double winScale = dpi / 96.0;

                    popW = (int)Math.Round(window.ActualWidth * winScale);
                    popH = (int)Math.Round(window.ActualHeight * winScale);
                }

                const int margin = 10;
                int x = editor.Right - popW - margin;
                int y = editor.Top + margin;

                // 가장 가까운 모니터 작업 영역으로 클램프를 위해 문서의 오른쪽&상단 기준 좌표 사용
                var docBottomRightPoint = new System.Drawing.Point(editor.Right - 1, editor.Top + 1);
                var workingArea = System.Windows.Forms.Screen.FromPoint(docBottomRightPoint).WorkingArea;

                // The right-edge clamp runs after the left one, so a popup wider than the working
                // area ends up flush with the right edge.
                if (x < workingArea.Left)
                    x = workingArea.Left;
                if (x + popW > workingArea.Right)
                    x = workingArea.Right - popW;

                if (y < workingArea.Top)
                    y = workingArea.Top;
                if (y + popH > workingArea.Bottom)
                    y = workingArea.Bottom - popH;

                // Only the position changes: size, z-order and activation stay as they are.
                Win32.SetWindowPos(popupHwnd, IntPtr.Zero, x, y, 0, 0, Win32.SWP_NOSIZE | Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE);
            }
            catch (Exception ex)
            {
            }
        }
        
        public void SetDipFactor(double dipFactor)
        {
            if (dipFactor <= 0)
                dipFactor = 1.0;
            _dipFactor = dipFactor;
        }
        
        /// <summary>
        /// Scales the tooltip's root element by the factor, e.g. 1.5 renders it at 150%. Content
        /// that is not a FrameworkElement is left unscaled.
        /// </summary>
        private void ToolTip_OnOpened(object sender, RoutedEventArgs e)
        {
            if (sender is not ToolTip toolTip)
                return;

            var scale = _dipFactor;
            if (scale <= 0)
                scale = 1.0;

            if (toolTip.Content is not FrameworkElement root)
                return;

            root.LayoutTransform = new ScaleTransform(scale, scale);
            root.UseLayoutRounding = true;
            root.SnapsToDevicePixels = true;
        }
        
        /// <summary>
        /// 메모리 누수 방지를 위해 할당 해제 필요(Dispose pattern: Released resources and Event unsubscription)
        /// Dispose(bool disposing) <- 객체를 잡을지 관리
        /// GC.SuppressFinalize <- Finalizer 호출 방지
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing. OnWindowFollowPositionChanged also checks this flag, so
            // late events after disposal are ignored.
            if (!_disposed)
            {
                if (disposing)
                {
                    AddinServices.WindowFollowPositionChanged -= OnWindowFollowPositionChanged;

                    if (_leaveMenuCts != null)
                    {
                        _leaveMenuCts.Cancel();
                        _leaveMenuCts.Dispose();
                    }
                    
                    if (DragThumb != null)
                    {
                        DragThumb.PreviewMouseLeftButtonDown -= OnResetBtnMouseDown;
                        DragThumb.PreviewMouseLeftButtonUp -= ResetBtn_OnMouseLeftButtonUp;
                    }
                }
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
