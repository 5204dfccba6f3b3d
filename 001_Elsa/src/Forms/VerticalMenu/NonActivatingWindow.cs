/*
 * Provides a borderless, transparent, size-to-content window that never takes activation or
 * keyboard focus, for floating UI kept above an owner window. The constructor sets the WPF-side
 * properties. Once the native handle exists, OnSourceInitialized adds the no-activate and
 * tool-window styles, sets the owner if SetParentWindow was called earlier, installs WndProc and
 * subscribes to the two static raise events. Any code can then use RequestRaiseZNow or
 * RequestRaiseSpecificNow to bring matching instances to the top without activating them.
 * WindowLayerCoordinator is notified when an owned window appears, is moved or closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Elsa.Windows;
using Elsa.Services.WindowLayer;

namespace Elsa.Forms.VerticalMenu
{
    public class NonActivatingWindow : Window
    {
        private const int WM_SETFOCUS = 0x0007;
        private const int WM_KILLFOCUS = 0x0008;
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;

        private Point _dragStartPoint;
        private IntPtr _hwnd = IntPtr.Zero;
        private HwndSource? _hwndSource;
        private bool _isDragging;

        /// <summary>
        /// Stays zero unless SetParentWindow is called. A zero value disables owner assignment and
        /// every coordinator notification.
        /// </summary>
        private IntPtr _parentWindowHandle = IntPtr.Zero;
        // Option: adjust Z order when the parent window moves or is moved
        private readonly bool _raiseZOnMove = true;

        public NonActivatingWindow()
        {
            SetCurrentValue(UseLayoutRoundingProperty, true);
            SetCurrentValue(SnapsToDevicePixelsProperty, true);
            Focusable = false;
            KeyboardNavigation.SetIsTabStop(this, false);
            KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.None);
            KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.None);
            KeyboardNavigation.SetControlTabNavigation(this, KeyboardNavigationMode.None);
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            // WPF accepts AllowsTransparency only before the window is shown and only together
            // with WindowStyle.None, so both are set in the constructor.
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            SizeToContent = SizeToContent.WidthAndHeight;

            SourceInitialized += OnSourceInitialized;
            DpiChanged += OnDpiChanged;
        }

        public event EventHandler LogicalDpiChanged;

        /// <summary>
        /// Must be called before the window is shown, because the owner link and the first
        /// coordinator notification are applied only in OnSourceInitialized. A later call affects
        /// only raise filtering, move notifications and close.
        /// </summary>
        public void SetParentWindow(IntPtr parentWindowHandle)
        {
            _parentWindowHandle = parentWindowHandle;
        }

        /// <summary>
        /// Static, so every open instance is subscribed from OnSourceInitialized until OnClosed,
        /// and one invocation reaches all of them.
        /// </summary>
        public static event Action<nint>? RequestRaiseZ;

        public static event Action<nint, nint>? RequestRaiseSpecific;

        public static void RequestRaiseZNow(nint parentRootHandle)
        {
            RequestRaiseZ?.Invoke(parentRootHandle);
        }

        public static void RequestRaiseSpecificNow(nint parentRootHandle, nint targetHandle)
        {
            RequestRaiseSpecific?.Invoke(parentRootHandle, targetHandle);
        }

        private void OnSourceInitialized(object? sender, EventArgs e)
        {
            _hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (_hwndSource is null)
            {
                return;
            }

            _hwnd = _hwndSource.Handle;

            // WS_EX_NOACTIVATE keeps clicks from activating the window, and WS_EX_TOOLWINDOW keeps
            // it out of the taskbar and Alt+Tab. OR-ing into the current value keeps the existing
            // extended styles.
            var exStyle = Win32.GetWindowLong(_hwnd, Win32.GWL_EXSTYLE);
            exStyle |= Win32.WS_EX_NOACTIVATE;
            exStyle |= Win32.WS_EX_TOOLWINDOW;
            Win32.SetWindowLong(_hwnd, Win32.GWL_EXSTYLE, exStyle);

            if (_parentWindowHandle != IntPtr.Zero)
            {
                // GWLP_HWNDPARENT sets the Win32 owner, so the window stays above the owner in Z
                // order and is hidden when the owner is minimized.
                Win32.SetWindowLong(_hwnd, Win32.GWLP_HWNDPARENT, _parentWindowHandle.ToInt32());
            }

            _hwndSource.AddHook(WndProc);

            // Subscribe event when the parent window is raised
            RequestRaiseZ += OnRequestRaiseZ;
            RequestRaiseSpecific += OnRequestRaiseSpecific;

            // Notify the window layer coordinator that the floating UI of the parent window changed
            if (_parentWindowHandle != IntPtr.Zero)
            {
                WindowLayerCoordinator.NotifyFloatingUiChanged(_parentWindowHandle);
            }
        }

        /// <summary>
        /// A zero root raises every instance; otherwise only windows whose owner equals the given
        /// handle are raised. For example, RequestRaiseZNow(0) raises all open instances, while
        /// RequestRaiseZNow(h) raises only those set up with SetParentWindow(h).
        /// </summary>
        private void OnRequestRaiseZ(IntPtr parentRootHandle)
        {
            if (parentRootHandle == IntPtr.Zero)
            {
                RaiseToTopNoActivate();
                return;
            }

            if (_parentWindowHandle != IntPtr.Zero && _parentWindowHandle == parentRootHandle)
            {
                RaiseToTopNoActivate();
            }
        }

        private void OnRequestRaiseSpecific(IntPtr parentRootHandle, IntPtr targetHandle)
        {
            // Both the target and this window's handle must be known, so a window whose handle is
            // not yet created never matches.
            if (targetHandle == IntPtr.Zero || _hwnd == IntPtr.Zero)
            {
                return;
            }
            if (_parentWindowHandle == parentRootHandle && _hwnd == targetHandle)
            {
                // Selectively raise only specified targets
                RaiseToTopNoActivate();
                return;
            }
        }



        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_ENTERSIZEMOVE:
                case WM_EXITSIZEMOVE:

                    // Both the start and the end of a user move or resize are reported to the
                    // coordinator together with this window's own handle.
                    if (_raiseZOnMove && _parentWindowHandle != IntPtr.Zero)
                    {
                        WindowLayerCoordinator.NotifyFloatingUiChanged(_parentWindowHandle, _hwnd);
                    }

                    break;
                case Win32.WM_MOUSEACTIVATE:
                    // Returning MA_NOACTIVATE with handled set lets the click reach the window
                    // while the previously active window stays active.
                    handled = true;
                    return (IntPtr)Win32.MA_NOACTIVATE;
                case Win32.WM_ACTIVATE:
                    // Activation, meaning any state other than WA_INACTIVE, is marked handled so
                    // WPF's own activation handling is skipped. Deactivation still passes through.
                    if (wParam.ToInt32() != Win32.WA_INACTIVE)
                    {
                        handled = true;
                    }
                    break;
                case WM_SETFOCUS:
                case WM_KILLFOCUS:
                    // Focus gain and loss messages are swallowed so WPF does not move keyboard
                    // focus into this window.
                    handled = true;
                    break;
                // When DPI changes (monitor movement or lock screen, etc.), re-adjust layout.
                case Win32.WM_DPICHANGED:
                    LogicalDpiChanged?.Invoke(this, EventArgs.Empty);
                    break;
            }

            return IntPtr.Zero;
        }

        private void RaiseToTopNoActivate()
        {
            if (_hwnd == IntPtr.Zero)
            {
                return;
            }
            // Bring to the top of the Z order without activation to avoid stealing focus.
            Win32.SetWindowPos(_hwnd, IntPtr.Zero, 0, 0, 0, 0, Win32.SWP_NOSIZE | Win32.SWP_NOMOVE | Win32.SWP_NOACTIVATE);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                _isDragging = true;
                _dragStartPoint = e.GetPosition(this);
                CaptureMouse();
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // The window moves by the cursor's offset from the press point, measured inside the
            // window, which keeps that point under the cursor. For example, pressed at (10,5) and
            // now at (14,3): Left grows by 4 and Top shrinks by 2.
            if (_isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                var position = e.GetPosition(this);
                var deltaX = position.X - _dragStartPoint.X;
                var deltaY = position.Y - _dragStartPoint.Y;
                Left += deltaX;
                Top += deltaY;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                _isDragging = false;
                ReleaseMouseCapture();
            }
        }

        private void OnDpiChanged(object? sender, DpiChangedEventArgs e)
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribing from the static events is required. Otherwise the static delegates
            // would keep this closed window reachable and still call SetWindowPos on its handle.
            SourceInitialized -= OnSourceInitialized;
            DpiChanged -= OnDpiChanged;
            RequestRaiseZ -= OnRequestRaiseZ;
            RequestRaiseSpecific -= OnRequestRaiseSpecific;
            if (_parentWindowHandle != IntPtr.Zero)
            {
                WindowLayerCoordinator.NotifyFloatingUiChanged(_parentWindowHandle);
            }

            try
            {
                // Exceptions from removing the hook are ignored so base close handling still runs.
                _hwndSource?.RemoveHook(WndProc);
            }
            catch
            {
            }
            base.OnClosed(e);
        }
    }
}
