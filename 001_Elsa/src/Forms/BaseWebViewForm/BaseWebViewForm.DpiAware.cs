/*
 * Keeps a WebView form sized in proportion to the DPI of the monitor it is on, scaling design
 * sizes given at 96 DPI. Subclasses supply the 96-DPI client and minimum sizes and call
 * InitializeDpiBase, and a queued call applies the window DPI once the handle exists.
 * WM_DPICHANGED moves the window to the suggested rectangle and rescales at once. Settings and
 * display changes queue a deferred pass that reads the monitor DPI. Every DPI-driven resize goes
 * through ApplyScaleIfNeeded, which does nothing when the DPI equals the last one applied.
 */
using Elsa.Lib;
using System;
using System.Drawing;
using static Elsa.Windows.Win32;
using RECT = Elsa.Windows.Win32.RECT;
using WINDOWPOS = Elsa.Windows.Win32.WINDOWPOS;
using WM = Elsa.Windows.Win32.WM;

namespace Elsa.Forms.BaseWebViewForm
{
    public abstract class DpiAwareWebViewForm : BaseWebViewForm
    {
        protected const int BASE_DPI = 96;

        protected abstract Size DesignClientSize96 { get; }
        protected abstract Size DesignMinSize96 { get; }

        /// <summary>
        /// Starts at 0, and zero or negative DPIs are replaced by 96 before the comparison, so the
        /// first ApplyScaleIfNeeded call always scales.
        /// </summary>
        private int _lastDpi;
        /// <summary>
        /// Counts deferred passes that found no DPI change; it is reset by WM_DPICHANGED and
        /// whenever a pass falls through to apply.
        /// </summary>
        private int _extraPassCount;
        /// <summary>
        /// Keeps at most one PostStabilizeLayout queued; it is cleared when that pass runs or when
        /// WM_DPICHANGED arrives.
        /// </summary>
        private bool _postStabilizeQueued;

        protected DpiAwareWebViewForm(ExceptionCatcher exceptionCatcher, int cornerRadius = 0) : base(exceptionCatcher, cornerRadius)
        {
        }

        // 2) Initial DPI setup
        protected void InitializeDpiBase()
        {
            // Automatic scaling is off, so only this class's arithmetic resizes the form; these
            // 96-DPI sizes are corrected by the later ApplyScaleIfNeeded.
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            AutoScaleDimensions = new SizeF(BASE_DPI, BASE_DPI);

            ClientSize = DesignClientSize96;
            MinimumSize = DesignMinSize96;
        }

        // 2) Handle creation: enforce current window DPI
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Posted via BeginInvoke so it runs on the UI thread after the current message
            // handling returns.
            BeginInvoke(new Action(EnforceCurrentMonitorDpi));
        }

        // 3) WM_DPICHANGED + 4) Display/settings change post-stabilize
        protected override unsafe void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == (int)WM.DPICHANGED)
            {
                _postStabilizeQueued = false;
                _extraPassCount = 0;

                // The low word of wParam holds the x-axis DPI; for example, 144 gives a scale of
                // 1.5.
                var dpi = (int)(m.WParam.ToInt64() & 0xFFFF);
                if (dpi <= 0) dpi = BASE_DPI;

                // lParam points at the rectangle Windows suggests for the new DPI; the window is
                // moved there before the client size is recomputed.
                var suggested = (RECT*)m.LParam;

                Elsa.Windows.Win32.SetWindowPos(
                    Handle,
                    System.IntPtr.Zero,
                    suggested->Left,
                    suggested->Top,
                    suggested->Right - suggested->Left,
                    suggested->Bottom - suggested->Top,
                    (uint)(SWP.NOZORDER | SWP.NOACTIVATE | SWP.NOOWNERZORDER));

                ApplyScaleIfNeeded(dpi);

                m.Result = System.IntPtr.Zero;
                return;
            }

            if (m.Msg == (int)WM.SETTINGCHANGE || m.Msg == (int)WM.DISPLAYCHANGE)
            {
                // The base class handles the message first, and only then is the deferred pass
                // queued.
                base.WndProc(ref m);
                QueuePostStabilize();
                return;
            }

            base.WndProc(ref m);
        }

        private void QueuePostStabilize()
        {
            if (_postStabilizeQueued) return;
            _postStabilizeQueued = true;
            BeginInvoke(new Action(PostStabilizeLayout));
        }

        // 1) Main DPI detection: monitor DPI is source of truth (form DPI can lag)
        private int GetCurrentMonitorDpi()
        {
            try
            {
                var hMon = MonitorFromWindow(Handle, (uint)MonitorDefaultTo.MONITOR_DEFAULTTONEAREST);
                // Monitor DPI is used only when the call returns 0 and x is within 48 to 768;
                // otherwise, or on an exception, the window DPI is used, then 96.
                if (hMon != System.IntPtr.Zero &&
                    GetDpiForMonitor(hMon, 0, out var dx, out _) == 0 &&
                    dx >= 48 && dx <= 768)
                {
                    return (int)dx;
                }
            }
            catch
            {
            }

            var formDpi = GetDpiForWindow(Handle);
            return formDpi > 0 ? formDpi : BASE_DPI;
        }

        protected void ApplyScaleIfNeeded(int dpi)
        {
            if (dpi <= 0) dpi = BASE_DPI;
            // Repeated calls at an unchanged DPI leave a user-resized client size untouched.
            if (_lastDpi == dpi) return;
            _lastDpi = dpi;

            double scale = (double)dpi / BASE_DPI;

            SuspendLayout();
            try
            {
                // The minimum is lowered first so that, when moving to a lower DPI, the old larger
                // minimum does not clamp the new client size.
                ApplyMinimumSizeForDpi(dpi);

                // 5) Scale designed client size
                int newW = (int)System.Math.Round(DesignClientSize96.Width * scale);
                int newH = (int)System.Math.Round(DesignClientSize96.Height * scale);

                if (ClientSize.Width != newW || ClientSize.Height != newH)
                    ClientSize = new Size(newW, newH);
            }
            finally
            {
                ResumeLayout(true);
            }
        }

        // 5) Scale designed min size
        private void ApplyMinimumSizeForDpi(int dpi)
        {
            if (dpi <= 0) dpi = BASE_DPI;
            double scale = (double)dpi / BASE_DPI;

            MinimumSize = new Size(
                (int)System.Math.Round(DesignMinSize96.Width * scale),
                (int)System.Math.Round(DesignMinSize96.Height * scale));
        }

        private void EnforceCurrentMonitorDpi()
        {
            if (IsDisposed || !IsHandleCreated) return;
            // Reads the window DPI here, unlike PostStabilizeLayout, which prefers the monitor
            // DPI.
            var dpi = GetDpiForWindow(Handle);
            ApplyScaleIfNeeded(dpi);
        }


        // 4) Stabilize after display/settings changes
        // 6) Up to 3 extra passes while the monitor DPI still matches the last applied DPI
        private void PostStabilizeLayout()
        {
            _postStabilizeQueued = false;
            if (IsDisposed || !IsHandleCreated) return;

            var dpi = GetCurrentMonitorDpi();

            // While the monitor DPI matches the last applied one, the pass requeues itself for
            // counts 0, 1 and 2. At count 3 it falls through, resets the count, and
            // ApplyScaleIfNeeded returns without change.
            if (dpi == _lastDpi && _extraPassCount < 3)
            {
                _extraPassCount++;
                BeginInvoke(new Action(QueuePostStabilize));
                return;
            }

            _extraPassCount = 0;
            ApplyScaleIfNeeded(dpi);
        }
    }
}
