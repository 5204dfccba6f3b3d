/*
 * Shows a borderless popup with a "Save" header, a close button and a fill panel that embeds a
 * child form, placed next to an anchor rectangle that a caller supplies as a callback. ShowUnder
 * stores the callback and owner, sizes and places the window, shows it and starts a 100 ms timer
 * that repositions it inside the monitor working area on each tick. Sizes, padding, title font and
 * back glyph are scaled by hand from 96-DPI constants in ApplyPerMonitorUiMetrics. Closing sets a
 * flag and stops the timer, so later ticks do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elsa.Windows;

namespace Elsa.Forms.HorizontalMenu;

public sealed class SaveForm : Form
{
    private const int HeaderHeightPx = 36;
    private const int AnchorGapPx = 8;
    private const int WindowWidthPx = 340;
    private const int WindowHeightPx = 440;
    private const int DpiFallback = 96;
    private static readonly Color BorderGray = Color.FromArgb(222, 222, 222);
    private static readonly Color HeaderBg = Color.FromArgb(243, 243, 243);
    private readonly System.Windows.Forms.Button backBtn;
    private readonly System.Windows.Forms.Panel content = new() { Dock = DockStyle.Fill };
    private readonly System.Windows.Forms.Timer trackTimer;
    private readonly Panel header;
    private readonly Label title;
    /// <summary>
    /// Last DPI applied by ApplyPerMonitorUiMetrics; it starts at 0, so the first call always
    /// applies metrics.
    /// </summary>
    private int currentDpi;
    private bool closing;
    private Func<Rectangle>? anchorProvider;
    private int currentDpiValue = DpiFallback;
    private IntPtr ownerWindow = IntPtr.Zero;

    public SaveForm()
    {
        // Built-in autoscaling is off because ApplyPerMonitorUiMetrics scales every size from the
        // 96-DPI constants itself.
        AutoScaleMode = AutoScaleMode.None;
        AutoScaleDimensions = new SizeF(96f, 96f);

        StartPosition = FormStartPosition.Manual;
        ShowInTaskbar = false;
        MinimizeBox = false;
        MaximizeBox = false;
        FormBorderStyle = FormBorderStyle.None;

        ClientSize = new Size(WindowWidthPx, WindowHeightPx);
        TopMost = false;

        BackColor = Color.White;
        DoubleBuffered = true;
        // The 1px padding keeps docked children off the outer ring where OnPaint draws the border.
        Padding = new Padding(1);

        header = new Panel
        {
            Dock = DockStyle.Top,
            Height = HeaderHeightPx,
            BackColor = HeaderBg,
            Padding = new Padding(12, 6, 12, 6)
        };

        title = new Label
        {
            AutoSize = true,
            Text = "Save",
            Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 10.5f, FontStyle.Bold),
            ForeColor = Color.FromArgb(17, 17, 17),
            Dock = DockStyle.Left,
            TextAlign = ContentAlignment.MiddleLeft
        };

        backBtn = new System.Windows.Forms.Button
        {
            FlatStyle = FlatStyle.Flat,
            Width = 26,
            Dock = DockStyle.Right,
            TabStop = false,
        };

        backBtn.Click += (_, __) => Close();
        backBtn.Image = null;
        backBtn.UseVisualStyleBackColor = false;
        backBtn.BackColor = HeaderBg;
        backBtn.FlatStyle = FlatStyle.Flat;
        backBtn.FlatAppearance.BorderSize = 0;

        header.Margin = Padding.Empty;
        content.Margin = Padding.Empty;

        header.Controls.Add(backBtn);
        header.Controls.Add(title);

        // Fill content is added before the Top-docked header so the header takes its strip first
        // and content gets the rest.
        Controls.Add(content);
        Controls.Add(header);

        trackTimer = new System.Windows.Forms.Timer { Interval = 100 };
        trackTimer.Tick += (_, __) => UpdatePositionIfNeeded();

        // KeyPreview lets Escape close the form even when a control inside the embedded child has
        // focus.
        KeyPreview = true;
        KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Escape) Close();
        };
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);

        // Deferred with BeginInvoke so the DPI query runs after handle creation finishes; the
        // guard skips it if the form was disposed or lost its handle in between.
        BeginInvoke(new Action(() =>
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }

            int dpi = GetEffectiveMonitorDpi();
            ApplyPerMonitorUiMetrics(dpi);
            UpdatePositionIfNeeded();
        }));
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Uses the window's own DPI here; ApplyPerMonitorUiMetrics returns at once if it matches
        // the DPI already applied.
        int dpi = Win32.GetDpiForWindow(Handle);
        ApplyPerMonitorUiMetrics(dpi);

        UpdatePositionIfNeeded();
    }

    protected override void WndProc(ref Message m)
    {
        const int WM_DPICHANGED = 0x02E0;

        if (m.Msg == WM_DPICHANGED)
        {
            // dpi: LOWORD(wParam)
            int newDpi = unchecked((int)(m.WParam.ToInt64() & 0xFFFF));
            if (newDpi <= 0)
                newDpi = DpiFallback;

            unsafe
            {
                // lParam points to suggested RECT
                var suggested = (Win32.RECT*)(void*)m.LParam;

                // Moves and resizes to the rectangle Windows suggests, without changing z-order or
                // activation.
                Win32.SetWindowPos(
                    Handle,
                    IntPtr.Zero,
                    suggested->Left,
                    suggested->Top,
                    suggested->Right - suggested->Left,
                    suggested->Bottom - suggested->Top,
                    Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE | Win32.SWP_NOOWNERZORDER);
            }

            // Perform a clean top-down reflow in one go
            ApplyPerMonitorUiMetrics(newDpi);
            // A zero result marks the message handled, and returning before base.WndProc keeps the
            // default DPI handling from running as well.
            m.Result = IntPtr.Zero;
            return;
        }

        base.WndProc(ref m);
    }

    /// <summary>
    /// Prefers the effective DPI of the monitor nearest the window, taken only on a zero (success)
    /// result and within 48 to 768; otherwise, or if the query throws, it uses the window DPI, and
    /// 96 if that is not positive.
    /// </summary>
    private int GetEffectiveMonitorDpi()
    {
        try
        {
            nint mon = Win32.MonitorFromWindow(Handle, Win32.MONITOR_DEFAULTTONEAREST);

            if (mon != IntPtr.Zero &&
                Win32.GetDpiForMonitor(mon, Win32.MDT_EFFECTIVE_DPI, out var dx, out _) == 0 &&
                dx >= 48 && dx <= 768)
            {
                return (int)dx;
            }
        }
        catch
        {
        }

        int fallback = Win32.GetDpiForWindow(Handle);
        return fallback > 0 ? fallback : DpiFallback;
    }

    private void ApplyPerMonitorUiMetrics(int dpi)
    {
        if (dpi <= 0) dpi = DpiFallback;
        // Repeated calls with the same DPI, such as timer ticks on one monitor, return here
        // without touching layout.
        if (currentDpi == dpi) return;
        currentDpi = dpi;

        // Example at 144 DPI: scale 1.5 gives client size 510x660, header 54 with padding
        // 18/9/18/9, a 36px square back button, pad 6 and a 24px glyph.
        double scale = dpi / 96.0;

        int w = (int)Math.Round(WindowWidthPx * scale);
        int h = (int)Math.Round(WindowHeightPx * scale);
        if (ClientSize.Width != w || ClientSize.Height != h)
        {
            ClientSize = new Size(w, h);
        }

        SuspendLayout();
        try
        {
            int headerH = (int)Math.Round(HeaderHeightPx * scale);
            header.Height = headerH;
            header.Padding = new Padding(
                (int)Math.Round(12 * scale),
                (int)Math.Round(6 * scale),
                (int)Math.Round(12 * scale),
                (int)Math.Round(6 * scale));

            // The button fills the header's inner height; Math.Max keeps it at least 1px if
            // padding exceeds the height.
            int inner = header.Height - header.Padding.Vertical;
            inner = Math.Max(1, inner);
            backBtn.Width = inner;
            backBtn.Height = inner;

            int pad = (int)Math.Round(4 * scale);
            backBtn.Margin = new Padding(0, pad, pad, pad);
            backBtn.Padding = new Padding(pad);

            // 10.5pt is 14px at 96 DPI (10.5*96/72); multiplying by scale and using pixel units
            // keeps the font from being scaled again, e.g. 21px at 144 DPI.
            float titlePt = 10.5f * 96f / 72f * (float)scale;
            var newFont = new Font(SystemFonts.MessageBoxFont.FontFamily,
                titlePt, FontStyle.Bold, GraphicsUnit.Pixel);
            var old = title.Font;
            title.Font = newFont;
            old?.Dispose();

            int glyph = Math.Max(8, inner - pad * 2);

            {
                var oldImg = backBtn.Image;
                var src = Icons.GetImage("back_24");
                if (src is not null)
                {
                    using var bmp = RenderForDpi(src, glyph, dpi);
                    // Copies the rendered bitmap, since the using declaration disposes bmp at the
                    // end of this block.
                    backBtn.Image = new Bitmap(bmp);
                }
                oldImg?.Dispose();
            }

            backBtn.ImageAlign = ContentAlignment.MiddleCenter;
            backBtn.Text = string.Empty;
            backBtn.FlatStyle = FlatStyle.Flat;
            backBtn.FlatAppearance.BorderSize = 0;

            Invalidate(true);
        }
        finally
        {
            ResumeLayout(true);
        }
    }

    private static Bitmap RenderForDpi(System.Windows.Media.ImageSource src, int glyphPx, double dpi)
    {
        if (dpi <= 0)
        {
            dpi = DpiFallback;
        }

        // WPF works in DIPs, so scale down the layout size first.
        double dips = glyphPx * 96.0 / dpi;

        var dv = new System.Windows.Media.DrawingVisual();
        using (var dc = dv.RenderOpen())
            dc.DrawImage(src, new System.Windows.Rect(0, 0, dips, dips));

        // The target is glyphPx pixels at dpi, so 24px at 144 DPI means 16 DIPs drawn above, which
        // fill exactly 24 pixels.
        var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(
            glyphPx, glyphPx,
            dpi, dpi,
            System.Windows.Media.PixelFormats.Pbgra32);
        rtb.Render(dv);

        var png = new System.Windows.Media.Imaging.PngBitmapEncoder();
        png.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));

        using var ms = new System.IO.MemoryStream();
        png.Save(ms);
        ms.Position = 0;

        using var tmp = new Bitmap(ms);
        // A Bitmap built from a stream needs that stream open for its lifetime, so it is copied
        // before ms is disposed; SetResolution stores the DPI in the copy.
        var final = new Bitmap(tmp);
        final.SetResolution((float)dpi, (float)dpi);

        return final;
    }

    /// <summary>
    /// Renders the back_24 icon at glyphPx as the button's only content, disposing the previous
    /// image; leaves the button unchanged when the icon is missing.
    /// </summary>
    private void ApplyBackIcon(System.Windows.Forms.Button button, int glyphPx, double dpi)
    {
        var src = Icons.GetImage("back_24");
        if (src is null)
        {
            return;
        }

        using var bmp = RenderForDpi(src, glyphPx, dpi);

        button.Image?.Dispose();
        button.Image = new Bitmap(bmp);
        button.ImageAlign = ContentAlignment.MiddleCenter;
        button.Text = string.Empty;
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderSize = 0;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
        e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;

        using var pen = new Pen(BorderGray, 1f);
        // Width-1 and Height-1 keep the 1px outline inside the form, since DrawRectangle covers
        // width+1 pixels.
        e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
    }

    /// <summary>
    /// Embeds a form as the only child of the content panel; a null child is ignored.
    /// </summary>
    public void SetContent(Form child)
    {
        if (child == null) return;

        content.Controls.Clear();

        // TopLevel must be false before a form can be added as a child control.
        child.TopLevel = false;
        child.FormBorderStyle = FormBorderStyle.None;
        child.Dock = DockStyle.Fill;

        content.Controls.Add(child);

        child.Show();
        child.BringToFront();

        Activate();
    }

    /// <summary>
    /// Can be called again while visible: it replaces the anchor and owner, reapplies metrics and
    /// position, and starts the timer only if it is stopped.
    /// </summary>
    public void ShowUnder(Func<Rectangle> anchorProvider, IntPtr ownerWindow)
    {
        this.anchorProvider = anchorProvider;
        this.ownerWindow = ownerWindow;
        int initialDpi = DpiFallback;
        // Initial DPI comes from the owner window when it is still a valid window, else 96; later
        // positioning passes switch to the monitor DPI.
        if (this.ownerWindow != IntPtr.Zero && Win32.IsWindow(this.ownerWindow))
        {
            int ownerDpi = Win32.GetDpiForWindow(this.ownerWindow);
            if (ownerDpi > 0) initialDpi = ownerDpi;
        }

        ApplyPerMonitorUiMetrics(initialDpi);

        UpdatePositionIfNeeded();

        if (!Visible)
        {
            if (this.ownerWindow != IntPtr.Zero)
            {
                var owner = new WordWindowHandle(this.ownerWindow);
                Show(owner);
            }
            else
            {
                Show();
            }
        }

        Activate();

        if (!trackTimer.Enabled)
        {
            trackTimer.Start();
        }
    }

    // Backward-compatible overload: ignores available-area clamping
    public void ShowUnder(Func<Rectangle> anchorProvider, IntPtr ownerWindow, Func<Rectangle> availableProvider)
    {
        // Delegate to the simpler implementation; the new logic uses the monitor working area instead.
        ShowUnder(anchorProvider, ownerWindow);
    }

    /// <summary>
    /// Places the window right-aligned under the anchor, gap pixels below it, then clamps to the
    /// working area of the anchor's screen. Example at 96 DPI: an anchor at x 1000, width 40,
    /// bottom 80 and a 340-wide window give x 700, y 88.
    /// </summary>
    private void UpdatePositionIfNeeded()
    {
        // Exceptions are swallowed so a failing anchor callback or a dying handle cannot escape
        // the timer's Tick handler.
        try
        {
            if (closing || IsDisposed || Disposing || !IsHandleCreated)
            {
                return;
            }

            if (anchorProvider == null)
            {
                return;
            }

            int dpi = GetEffectiveMonitorDpi();
            currentDpiValue = dpi;
            ApplyPerMonitorUiMetrics(dpi);

            var anchor = anchorProvider();
            var wa = Screen.FromRectangle(anchor).WorkingArea;

            int gap = (int)Math.Round(AnchorGapPx * (currentDpiValue / 96f));

            int x = anchor.Left - Width + anchor.Width;
            int y = anchor.Bottom + gap;

            if (x < wa.Left)
            {
                x = wa.Left;
            }

            if (x + Width > wa.Right)
            {
                x = wa.Right - Width;
            }

            // Not enough room below: flip above the anchor if that fits, else pin the bottom edge
            // to the working area bottom.
            if (y + Height > wa.Bottom)
            {
                int up = anchor.Top - Height - gap;
                y = up >= wa.Top ? up : (wa.Bottom - Height);
            }

            if (y < wa.Top)
            {
                y = wa.Top;
            }

            var rect = new Rectangle(x, y, Width, Height);
            // Clamping may push the window over the anchor; then it tries above, then right of the
            // anchor, then left, aligning its top with the anchor top within the working area.
            if (rect.IntersectsWith(anchor))
            {
                int above = anchor.Top - Height - gap;
                if (above >= wa.Top)
                {
                    y = above;
                }
                else
                {
                    if (anchor.Right + gap + Width <= wa.Right)
                    {
                        x = anchor.Right + gap;
                        y = Math.Min(Math.Max(anchor.Top, wa.Top), wa.Bottom - Height);
                    }
                    else
                    {
                        x = Math.Max(anchor.Left - Width - gap, wa.Left);
                        y = Math.Min(Math.Max(anchor.Top, wa.Top), wa.Bottom - Height);
                    }
                }
            }

            // Location is set only on change, so idle ticks do not move the window.
            if (Location.X != x || Location.Y != y)
            {
                Location = new Point(x, y);
            }
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception)
        {
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The flag is set before base closing runs, so any tick already queued returns early.
        closing = true;
        trackTimer.Stop();

        base.OnFormClosing(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        trackTimer.Stop();
        trackTimer.Dispose();

        base.OnFormClosed(e);
    }
}
