/*
 * Hosts a floating vertical menu inside a non-activating window that is kept near a Word editor.
 * Drag state is set when the drag handle is pressed and cleared on release or on WM_EXITSIZEMOVE,
 * seen through a window hook added once the host window's source exists. Follow-position
 * notifications for the tracked Word window are coalesced into dispatcher callbacks that place the
 * host 10 px inside the editor's top-left corner, clamped to that monitor's working area. After a
 * drag, focus is handed back to Word, and each menu button logs an analytics click before calling
 * the view model.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Elsa.Analytics;
using Elsa.Mellatia;
using Elsa.Services.AddinServices;
using Elsa.Windows;

namespace Elsa.Forms.VerticalMenu;

/// <summary>
/// VerticalMenuControl.xaml に対する相互作用ロジック
/// </summary>
public partial class VerticalMenuControl : UserControl, IDisposable
{
    public double DipFactor { get; private set; } = 1.0;

    // フィールド
    private readonly NonActivatingWindow? _hostWindow;
    private readonly IMellatiaUserInfoService _mellatiaUserInfoService;
    private readonly VerticalMenuViewModel _viewModel;
    private readonly IntPtr _wordEditorHandle;
    private readonly IntPtr _wordWindowHandle;

    private bool _disposed;
    /// <summary>
    /// Set to 1 while a position reset has been requested but not yet run.
    /// </summary>
    private int _positionResetQueued;
    /// <summary>
    /// Set to 1 while a drain callback is posted to the dispatcher or running, so at most one is
    /// pending at a time.
    /// </summary>
    private int _positionResetScheduled;

    public VerticalMenuControl(
        VerticalMenuViewModel viewModel,
        NonActivatingWindow hostWindow,
        IntPtr wordEditorHandle,
        IntPtr wordWindowHandle,
        IMellatiaUserInfoService mellatiaUserInfoService
    )
    {
        _viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // ホストウィンドウを保存
        _hostWindow = hostWindow;
        // Word ハンドルを保持
        _wordEditorHandle = wordEditorHandle;
        _wordWindowHandle = wordWindowHandle;

        _mellatiaUserInfoService = mellatiaUserInfoService;

        // ドラッグ用に Thumb のイベントにハンドラを登録
        DragHandle.PreviewMouseLeftButtonDown += OnDragHandleMouseDown;
        DragHandle.PreviewMouseLeftButtonUp += OnDragHandleMouseUp;

        _hostWindow.SourceInitialized += (_, _) =>
        {
            var source = PresentationSource.FromVisual(_hostWindow) as HwndSource;
            source?.AddHook(HostWndProc);
        };

        AddinServices.WindowFollowPositionChanged += OnWindowFollowPositionChanged;
    }
    
    // ドラッグ中かどうか
    public bool IsDragging { get; private set; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns zero without setting handled, so every message still reaches normal processing.
    /// </summary>
    private nint HostWndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        // WM_EXITSIZEMOVE: 移動モード終了
        const int WM_EXITSIZEMOVE = 0x0232;
        if (msg == WM_EXITSIZEMOVE)
        {
            // 移動／リサイズ終了を検知
            IsDragging = false;
        }

        return IntPtr.Zero;
    }

    private void OnWindowFollowPositionChanged(int trackedParentHwnd)
    {
        // Ignores notifications for other windows, those that arrive during a drag (so the user's
        // placement is not overwritten mid-move) and those that arrive after disposal.
        if (_disposed || IsDragging || trackedParentHwnd != _wordWindowHandle.ToInt32())
        {
            return;
        }

        QueueResetToDefaultPosition();
    }

    private void QueueResetToDefaultPosition()
    {
        // The request is recorded before the scheduling check, so a drain that is already running
        // sees it. Only the caller that flips the scheduled flag from 0 to 1 posts a callback. For
        // example, three notifications arriving before the dispatcher runs produce one post and
        // one reset.
        Interlocked.Exchange(ref _positionResetQueued, 1);

        if (Interlocked.Exchange(ref _positionResetScheduled, 1) != 0)
        {
            return;
        }

        try
        {
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render,
                (Action)DrainQueuedResetToDefaultPosition
            );
        }
        catch
        {
            // If posting throws, both flags are cleared so a later notification can schedule again
            // instead of being blocked forever.
            Interlocked.Exchange(ref _positionResetScheduled, 0);
            Interlocked.Exchange(ref _positionResetQueued, 0);
        }
    }

    private void DrainQueuedResetToDefaultPosition()
    {
        try
        {
            do
            {
                // The queued flag is cleared before each reset, so a request that arrives during
                // ResetToDefaultPosition causes another pass instead of being lost.
                Interlocked.Exchange(ref _positionResetQueued, 0);
                ResetToDefaultPosition();
            } while (Volatile.Read(ref _positionResetQueued) != 0);
        }
        finally
        {
            // A request that arrived after the loop's last check saw the scheduled flag still at 1
            // and did not post. This recheck posts for it, and the exchange ensures that only one
            // of this path and a concurrent QueueResetToDefaultPosition does so.
            Interlocked.Exchange(ref _positionResetScheduled, 0);

            if (Volatile.Read(ref _positionResetQueued) == 1 &&
                Interlocked.Exchange(ref _positionResetScheduled, 1) == 0)
            {
                try
                {
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Render,
                        (Action)DrainQueuedResetToDefaultPosition
                    );
                }
                catch
                {
                    // Only the scheduled flag is cleared here, so the pending request is retried
                    // by the next QueueResetToDefaultPosition call.
                    Interlocked.Exchange(ref _positionResetScheduled, 0);
                }
            }
        }
    }

    // ドラッグ終了後、Wordウィンドウをアクティブにする処理
    private void ActivateWordWindow()
    {
        try
        {
            var editorPtr = _wordEditorHandle;
            var hwnd = _wordWindowHandle;
            var current = Win32.GetCurrentThreadId();
            var target = Win32.GetWindowThreadProcessId(hwnd, out _);
            var attached = false;
            // Attaching this thread's input to the Word window's thread lets the foreground and
            // focus calls take effect across threads. Detaching in the finally block happens only
            // when attaching succeeded.
            if (current != target)
            {
                attached = Win32.AttachThreadInput(current, target, true);
            }

            try
            {
                Win32.SetForegroundWindow(hwnd);
                Win32.SetActiveWindow(hwnd);
                // Focus goes to the editor child handle, while foreground and activation go to the
                // top-level Word window.
                Win32.SetFocus(editorPtr);
            }
            finally
            {
                if (attached)
                {
                    Win32.AttachThreadInput(current, target, false);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    // ドラッグ用ぺりぺり
    private void OnDragHandleMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (_hostWindow != null)
            {
                // DragMove does not return until the mouse button is released, so
                // ActivateWordWindow in the finally block runs after the move ends. Exceptions
                // thrown by DragMove, such as when the button is no longer down, are swallowed.
                IsDragging = true;
                try
                {
                    // ドラッグ移動
                    _hostWindow.DragMove();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Wordウィンドウをアクティブ後回し
                    ActivateWordWindow();
                }
            }

            // Marks the press as handled so the handle does not process it further.
            e.Handled = true;
        }
        catch (Exception)
        {
        }
    }

    private void OnDragHandleMouseUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            IsDragging = false;
        }
        catch (Exception)
        {
        }
    }

    // 既定位置へのリセット
    public void ResetToDefaultPosition()
    {
        // When Word is minimized, the menu is hidden and no placement is done.
        if (Win32.IsIconic(_wordWindowHandle))
        {
            _hostWindow?.Hide();
            return;
        }

        try
        {
            if (_hostWindow == null)
            {
                return;
            }

            if (!Win32.GetWindowRect(_wordEditorHandle, out var wordRect))
            {
                return;
            }

            var hostHwnd = new WindowInteropHelper(_hostWindow).Handle;
            if (hostHwnd == IntPtr.Zero)
            {
                return;
            }

            int windowWidth;
            int windowHeight;
            // Uses the host's physical pixel size when available. Otherwise it scales WPF DIPs by
            // the window DPI, falling back to 96 when the DPI is 0. For example, at 144 dpi the
            // scale is 1.5, so 40 DIPs becomes 60 px.
            if (Win32.GetWindowRect(hostHwnd, out var hostRect))
            {
                windowWidth = hostRect.Right - hostRect.Left;
                windowHeight = hostRect.Bottom - hostRect.Top;
            }
            else
            {
                var dpi = Win32.GetDpiForWindow(hostHwnd);
                if (dpi <= 0)
                {
                    dpi = 96;
                }

                var scale = dpi / 96.0;
                windowWidth = (int)Math.Round(_hostWindow.ActualWidth * scale);
                windowHeight = (int)Math.Round(_hostWindow.ActualHeight * scale);
            }

            // Example: an editor at (100, 50) gives (110, 60). With an editor top of 900, a host
            // height of 300 and a working-area bottom of 1040, y is 910, which would overrun to
            // 1210, so it is pulled up to 740.
            var x = wordRect.Left + 10;
            var y = wordRect.Top + 10;
            // The monitor is the one containing a point just inside the editor's top-left corner.
            var workingArea = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(wordRect.Left + 1, wordRect.Top + 1)).WorkingArea;

            if (x < workingArea.Left)
            {
                x = workingArea.Left;
            }

            if (x + windowWidth > workingArea.Right)
            {
                x = workingArea.Right - windowWidth;
            }

            if (y < workingArea.Top)
            {
                y = workingArea.Top;
            }

            if (y + windowHeight > workingArea.Bottom)
            {
                y = workingArea.Bottom - windowHeight;
            }

            // Moves the window only, keeping its size and z-order and without activating it, so
            // focus stays in Word.
            Win32.SetWindowPos(
                hostHwnd,
                IntPtr.Zero,
                x,
                y,
                0,
                0,
                Win32.SWP_NOSIZE | Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE
            );
        }
        catch (Exception)
        {
        }
    }

    public void SetDipFactor(double dipFactor)
    {
        // Non-positive factors are replaced by 1.0.
        if (dipFactor <= 0)
        {
            dipFactor = 1.0;
        }

        DipFactor = dipFactor;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // Unsubscribing from the follow-position event stops new reset requests. The _disposed
            // flag also makes any already-delivered notification a no-op.
            if (disposing)
            {
                // イベントハンドラの解除
                AddinServices.WindowFollowPositionChanged -= OnWindowFollowPositionChanged;
                if (DragHandle != null)
                {
                    DragHandle.PreviewMouseLeftButtonDown -= OnDragHandleMouseDown;
                    DragHandle.PreviewMouseLeftButtonUp -= OnDragHandleMouseUp;
                }
            }

            _disposed = true;
        }
    }

    private void OpenDiffTaskPane(object sender, RoutedEventArgs e)
    {
        GaUiEventTracker.TrackMenuClick("逆引きメニュー", MenuAnalyticsLabels.DiffCheck, MenuAnalyticsLabels.DiffCheck);
        _viewModel.OpenDiffTaskPane();
    }

    private void OpenDocumentHistoryTaskPane(object sender, RoutedEventArgs e)
    {
        TrackAndOpenVerticalMenu(
            MenuAnalyticsLabels.DocumentHistory,
            "blhanayo-document-history-button",
            _viewModel.OpenDocumentHistoryTaskPane
        );
    }

    private void OpenCommentTaskPane(object sender, RoutedEventArgs e)
    {
        TrackAndOpenVerticalMenu(
            MenuAnalyticsLabels.CommentComposition,
            "blhanayo-comment-composition-button",
            _viewModel.OpenCommentTaskPane
        );
    }

    private void OpenHlinkTaskPane(object sender, RoutedEventArgs e)
    {
        TrackAndOpenVerticalMenu(
            MenuAnalyticsLabels.HyperlinkList,
            "blhanayo-hyperlink-list-button",
            _viewModel.OpenHlinkTaskPane
        );
    }

    /// <summary>
    /// Logs the click under the menu category with the given label and element id, then runs the
    /// view-model action. The diff handler above logs the same way but passes its label as the
    /// element id.
    /// </summary>
    private static void TrackAndOpenVerticalMenu(string label, string elementId, Action action)
    {
        GaUiEventTracker.TrackMenuClick("逆引きメニュー", label, elementId);
        action();
    }
}
