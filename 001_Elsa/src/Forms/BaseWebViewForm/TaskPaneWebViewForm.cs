using Elsa.Lib;
using Elsa.Logging;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elsa.Forms.BaseWebViewForm
{
    /// <summary>
    /// Base form for per-task-pane WebView2 winform translators.
    /// Locked-down: no border, no taskbar, not movable.
    /// </summary>
    public abstract class TaskPaneWebViewForm : BaseWebViewForm
    {
        private static ILogger Logger => ElsaLogger.Instance.CreateLogger(nameof(TaskPaneWebViewForm));
        private Rectangle _lastBounds = Rectangle.Empty;
        /// <summary>
        /// Stays at 96 until the handle reports a DPI or WM_DPICHANGED arrives.
        /// </summary>
        private int _currentDpi = 96;

        /// <summary>
        /// Current DPI for this form, updated on DPI change notifications.
        /// </summary>
        public int CurrentDpi
        {
            get => _currentDpi;
            protected set => _currentDpi = value;
        }

        /// <summary>
        /// Callback invoked when DPI changes (e.g. window moves to a monitor with different DPI).
        /// The AddIn should subscribe to push updated bounds.
        /// </summary>
        public Action DpiChangedCallback { get; set; }

        protected TaskPaneWebViewForm(ExceptionCatcher exceptionCatcher)
            : base(exceptionCatcher, cornerRadius: 0)
        {
            // With no border, no taskbar entry and manual placement, the host controls where the
            // form sits through UpdateBoundsFromPhysicalRect.
            TopLevel = true;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = false;
            BackColor = Color.White;
        }

        private static string FormatRect(Rectangle r) => $"{r.X},{r.Y} {r.Width}x{r.Height}";

        /// <summary>
        /// Intercept DPI change notifications. When Windows sends WM_DPICHANGED,
        /// update our CurrentDpi and notify the host so it can reposition at the correct scale.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The low and high words of WParam carry the same DPI for both axes. The callback runs
            // synchronously on the UI thread before the base class handles the message.
            if (m.Msg == DpiManager.WM_DPICHANGED)
            {
                // WParam low word = new DPI
                CurrentDpi = unchecked((int)(m.WParam.ToInt64() & 0xFFFF));
                DpiChangedCallback?.Invoke();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Once the native handle is created, capture the initial DPI and log diagnostics.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Seed DPI from the window handle
            try
            {
                // GetDpiForWindow returns 0 on failure, so the value is kept only when it is
                // positive.
                int wndDpi = Win32.GetDpiForWindow(Handle);
                if (wndDpi > 0)
                    CurrentDpi = wndDpi;
            }
            catch { /* GetDpiForWindow unavailable on very old Windows */ }

            Logger.LogInformation("TaskPaneWebViewForm {Type} handle created: 0x{Handle:X8}, Dpi={Dpi}, Bounds={Bounds}, Visible={Visible}.",
                GetType().Name, Handle, CurrentDpi, FormatRect(Bounds), Visible);
        }

        /// <summary>
        /// Set physical pixel bounds. A zero-size rectangle hides the form.
        /// Non-zero bounds show it with the given geometry.
        /// </summary>
        public void UpdateBoundsFromPhysicalRect(Rectangle physicalRect)
        {
            // _lastBounds is left unchanged here; a later show with the same rectangle still
            // applies it, because the skip below needs Visible.
            if (physicalRect.Width <= 0 || physicalRect.Height <= 0)
            {
                Logger.LogInformation("TaskPaneWebViewForm {Type} hiding (zero/negative bounds): Handle=0x{Handle:X8}, Rect={Rect}, Visible={Visible}.",
                    GetType().Name, IsHandleCreated ? Handle : IntPtr.Zero, FormatRect(physicalRect), Visible);
                if (Visible) Hide();
                return;
            }

            // Skip redundant bounds updates when visible and bounds unchanged
            if (Visible && physicalRect == _lastBounds)
                return;
            _lastBounds = physicalRect;

            if (!Visible)
            {
                // Set bounds before ShowWindow so the window appears at the right position.
                Bounds = physicalRect;
                // SW_SHOWNOACTIVATE shows the window without taking focus from Word.
                var ok = Win32.ShowWindow(Handle, Win32.SW_SHOWNOACTIVATE);
                Logger.LogInformation("TaskPaneWebViewForm {Type} show via ShowWindow: Handle=0x{Handle:X8}, ShowWindow={ShowOk}, Rect={Rect}, Bounds={Bounds}, Visible={Visible}.",
                    GetType().Name, Handle, ok, FormatRect(physicalRect), FormatRect(Bounds), Visible);
            }
            else
            {
                // Moves and resizes the window without changing z-order or activating it.
                var ok = Win32.SetWindowPos(
                    Handle,
                    IntPtr.Zero,
                    physicalRect.X,
                    physicalRect.Y,
                    physicalRect.Width,
                    physicalRect.Height,
                    Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE | 0x0200u /* SWP_NOOWNERZORDER */);

                Logger.LogInformation("TaskPaneWebViewForm {Type} update via SetWindowPos: Handle=0x{Handle:X8}, Ok={Ok}, Rect={Rect}, Bounds={Bounds}, Visible={Visible}.",
                    GetType().Name, Handle, ok, FormatRect(physicalRect), FormatRect(Bounds), Visible);
            }
        }

        /// <summary>
        /// Force this form's HWND above a Word task-pane host by placing the
        /// task-pane window directly behind this form in the z-order.
        /// </summary>
        public void EnsureAboveTaskPane(nint paneOrRootHandle)
        {
            // Does nothing until the handle exists, after disposal, or when no pane handle is
            // given.
            if (!IsHandleCreated || IsDisposed) return;
            if (paneOrRootHandle == IntPtr.Zero) return;

            uint flags = Win32.SWP_NOSIZE | Win32.SWP_NOMOVE | Win32.SWP_NOACTIVATE | 0x0200u /* SWP_NOOWNERZORDER */;
            // Passing this form's handle as insert-after puts the pane directly below this form.
            // NOSIZE and NOMOVE make the zero coordinates ignored.
            Win32.SetWindowPos(paneOrRootHandle, Handle, 0, 0, 0, 0, flags);
        }

    }
}
