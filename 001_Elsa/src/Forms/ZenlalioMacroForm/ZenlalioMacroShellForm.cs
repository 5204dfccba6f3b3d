/*
 * Provides a borderless tool window that embeds another form as its content and handles moving,
 * resizing, DPI scaling and activation on close itself. The client size is kept as a logical size
 * at 96 DPI. ApplyScaleIfNeeded multiplies it by the current DPI, WM_DPICHANGED reapplies it, and
 * only edge dragging by the user writes a new logical size back. SetContent places the child, and
 * ShowCentered records the owner window that centering, working-area choice and close-time
 * activation all read. A static list of shown shells lets a closing shell activate the newest
 * sibling with the same owner, or else the owner.
 */
using Elsa.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// <b>枠なし</b> のマクロ用シェル Form。
    /// バー全体ドラッグ・Esc・閉じた際の所有者ウィンドウの前面化を行う。
    /// 中身はネイティブ枠なしの WinForms Form を非トップレベルで埋め込む想定。
    ///
    /// <para>
    /// <b>DPI スケーリング方針</b>:
    /// WinForms の <c>AutoScaleMode.Dpi</c> は使わず、自前で WM_DPICHANGED を捌く。
    /// TopMost は使わない。
    /// </para>
    /// </summary>
    public sealed class ZenlalioMacroShellForm : Form
    {
        /// <summary>
        /// 表示中のシェル Form を表示順に保持するレジストリ。終了時に逆順で回し、
        /// 同じ所有者を持つ兄弟シェルへ <c>BringWindowToTop</c> するために使う。
        /// </summary>
        private static readonly List<ZenlalioMacroShellForm> s_openShells = new();

        /// <summary>
        /// Logical client size at 96 DPI, used when the constructor receives no size.
        /// </summary>
        private const int BaseWidthDip = 920;
        private const int BaseHeightDip = 760;

        /// <summary>
        /// When true there is no title bar: the panel is disposed in the constructor, and SetTitle
        /// and ApplyScaleIfNeeded leave the title controls alone.
        /// </summary>
        private readonly bool _chromeless;

        /// <summary>
        /// リサイズ時にベースサイズを書き換えないための抑制フラグ。
        /// (WM_DPICHANGED の処理で ClientSize を変えた時に論理ベースを上書きしないため)
        /// </summary>
        private bool _suppressBaseSizeSync;
        /// <summary>WM_ENTERSIZEMOVE で立て WM_EXITSIZEMOVE で下ろすフラグ。リアルタイムにベースサイズへ反映するかを判別する。</summary>
        private bool _userSizingInProgress;

        /// <summary>
        /// ResizeGripDip is the width of the edge band, in logical pixels, that counts as a resize
        /// border; at 144 DPI it is Round(8 * 144 / 96) = 12 pixels.
        /// </summary>
        private const int BaseDpi = 96;
        private const int ResizeGripDip = 8;

        /// <summary>
        /// Its width and height are set to the title bar's inner row height whenever a DPI other
        /// than the last applied one is applied.
        /// </summary>
        private readonly Button _closeButton = new()
        {
            FlatStyle = FlatStyle.Flat,
            Width = 26,
            Dock = DockStyle.Right,
            TabStop = false,
            Text = "\uf00d" // nf-fa-times (Font Awesome CSS の glyph)
        };

        private readonly Panel _content = new()
        {
            Dock = DockStyle.Fill
        };

        private readonly Panel _titleBar = new()
        {
            Dock = DockStyle.Top,
            Height = 36,
            BackColor = HeaderBack,
            Padding = new Padding(12, 6, 12, 6)
        };

        /// <summary>
        /// This font is replaced, and the old one disposed, on each DPI change.
        /// </summary>
        private readonly Label _titleLabel = new()
        {
            AutoSize = true,
            Text = "あわさびガードマクロ",
            Font = new Font(SystemFonts.MessageBoxFont!.FontFamily, 10.5f, FontStyle.Bold),
            ForeColor = Color.FromArgb(44, 36, 29),
            Dock = DockStyle.Left
        };

        private static readonly Color BorderColor = Color.FromArgb(216, 200, 182);
        private static readonly Color HeaderBack = Color.FromArgb(247, 239, 228);
        /// <summary>
        /// Starts at 96, so applying 96 does nothing; the constructor has already set the client
        /// size to the logical size at that DPI.
        /// </summary>
        private int _appliedDpi = BaseDpi;
        /// <summary>
        /// Logical client size; changed only by the constructor argument and by
        /// UpdateBaseClientSizeFromCurrent.
        /// </summary>
        private double _baseClientHeightDip = BaseHeightDip;
        private double _baseClientWidthDip = BaseWidthDip;
        /// <summary>
        /// Zero until ShowCentered. With zero, centering uses the working area and the sibling
        /// search matches other shells that also have no owner.
        /// </summary>
        private IntPtr _ownerHwnd = IntPtr.Zero;

        /// <summary>
        /// clientSize is taken as a logical 96-DPI size and replaces the defaults.
        /// </summary>
        public ZenlalioMacroShellForm(string title, bool chromeless = false, Size? clientSize = null)
        {
            _chromeless = chromeless;
            if (clientSize is Size dip)
            {
                _baseClientWidthDip = dip.Width;
                _baseClientHeightDip = dip.Height;
            }

            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.None;
            DoubleBuffered = true;
            // 親（Word UserForm）の MDI 配下に常時乗せる挙動のため TopMost は使わない。
            // WinForms の AutoScaleMode.Dpi は「親 Form の TopMost を一時的に外す」という
            // 副作用があり、ロード中のシェルが Word 本体に隠れる原因になっていた。
            TopMost = false;
            // AutoScaleMode.Dpi を外す理由:
            //   WinForms は独自に WM_DPICHANGED を受けて ApplyAutoScaling 系の処理を行うが、
            //   今回のように DPI を動的に変える場合は挙動が一定しない。代わりに自前で
            //   WM_DPICHANGED を捌く。
            AutoScaleMode = AutoScaleMode.None;
            // Equal to the logical size because no DPI has been applied yet.
            ClientSize = new Size(
                (int)Math.Round(_baseClientWidthDip),
                (int)Math.Round(_baseClientHeightDip));
            // ESC は Form 全体のキー入力で拾う
            KeyPreview = true;
            KeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    Close();
                }
            };

            _closeButton.Click += (_, _) => Close();
            _closeButton.UseVisualStyleBackColor = false;
            _closeButton.BackColor = HeaderBack;
            _closeButton.FlatAppearance.BorderSize = 0;

            _titleBar.Controls.Add(_closeButton);
            _titleBar.Controls.Add(_titleLabel);
            // Releasing capture and sending a caption click to this window lets the system move it
            // while the left button stays down.
            _titleBar.MouseDown += (_, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    Win32.ReleaseCapture();
                    Win32.SendMessage(Handle, 0x00A1 /*WM_NCLBUTTONDOWN*/, (IntPtr)2 /*HTCAPTION*/, IntPtr.Zero);
                }
            };

            // The content panel is added before the title bar so the title bar is docked to the
            // top first and the Fill panel takes the remaining space.
            Controls.Add(_content);
            if (!_chromeless)
            {
                Controls.Add(_titleBar);
            }
            else
            {
                _titleBar.Dispose();
            }
            // Leaves a one-pixel band around the children in which OnPaint's border shows;
            // ApplyScaleIfNeeded replaces it with 8 pixels times the scale.
            Padding = new Padding(1);

            BackColor = HeaderBack;
            _content.BackColor = HeaderBack;

            // Repaints the whole surface on resize so the border is drawn at the new edges.
            SetStyle(ControlStyles.ResizeRedraw, true);

            SetTitle(title);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // The tool-window extended style keeps the window off the taskbar and out of
                // Alt+Tab.
                cp.ExStyle |= 0x80 /* WS_EX_TOOLWINDOW */;
                return cp;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // DeviceDpi is the DPI the form was created on.
            ApplyScaleIfNeeded(DeviceDpi);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Shown 時点の DPI も加味して最終確認 (DPI が再度変わっていた場合の追随)
            var dpi = Win32.GetDpiForWindow(Handle);
            ApplyScaleIfNeeded(dpi);
            ClampSizeToWorkingArea();
            CenterToOwner();
            // Registered once, in show order; the newest entry is the first candidate a closing
            // sibling activates.
            if (!s_openShells.Contains(this)) s_openShells.Add(this);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // 実際にエッジをドラッグして確定したサイズのときだけベースに反映
            if (_userSizingInProgress)
            {
                // Only sizes set by the user dragging an edge become the new logical size;
                // programmatic changes such as scaling and clamping leave it as it is.
                UpdateBaseClientSizeFromCurrent();
            }
        }

        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // Removed before the search so this form is never chosen as its own successor.
            s_openShells.Remove(this);

            // 複数のシェル Form が扱えるよう、
            // 閉じた先には「同じオーナーを持つ兄弟シェルのうち最も新しいもの」を前面化する。
            // 該当なしの場合は所有者（= Word 本体）を前面化する。
            ZenlalioMacroShellForm? top = FindTopmostSiblingForOwner();

            // A sibling with the same owner takes priority over the owner; failures while
            // activating it are ignored.
            if (top is not null)
            {
                try
                {
                    Win32.BringWindowToTop(top.Handle);
                    Win32.SetForegroundWindow(top.Handle);
                    Win32.SetActiveWindow(top.Handle);
                }
                catch
                {
                    // ignored
                }
                return;
            }

            // The owner is activated only when one was set and its handle is still a window.
            if (_ownerHwnd != IntPtr.Zero && Win32.IsWindow(_ownerHwnd))
            {
                Win32.BringWindowToTop(_ownerHwnd);
                Win32.SetForegroundWindow(_ownerHwnd);
                Win32.SetActiveWindow(_ownerHwnd);
            }
        }

        /// <summary>
        /// 自分と同じオーナーを持つ、開いている他のシェル Form から「最も後ろに登録された
        /// （= 最も新しく表示された）」ものを返す。見つからなければ null。
        /// </summary>
        private ZenlalioMacroShellForm? FindTopmostSiblingForOwner()
        {
            for (var i = s_openShells.Count - 1; i >= 0; i--)
            {
                ZenlalioMacroShellForm other = s_openShells[i];
                if (ReferenceEquals(other, this)) continue;
                if (other._ownerHwnd != _ownerHwnd) continue;
                if (other.IsDisposed || !other.IsHandleCreated) continue;
                return other;
            }
            return null;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            using var pen = new Pen(BorderColor);
            var rect = ClientRectangle;
            // DrawRectangle covers width + 1 by height + 1 pixels, so one is taken off to keep the
            // right and bottom lines inside the client area.
            rect.Width -= 1;
            rect.Height -= 1;
            e.Graphics.DrawRectangle(pen, rect);
        }

        /// <summary>
        /// 縁の上への Hover 時にカーソル形状をリサイズ用に切り替えるため、
        /// <c>WM_NCHITTEST</c> で端・角を判定する。
        /// <c>WM_DPICHANGED</c> は推奨矩形へ移動・リサイズしてから自前でスケールを適用する。
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // These flags are set before any other handling, so size changes raised while the user
            // drags an edge count as user sizing.
            if (m.Msg == 0x0231 /*WM_ENTERSIZEMOVE*/)
            {
                _userSizingInProgress = true;
            }
            else if (m.Msg == 0x0232 /*WM_EXITSIZEMOVE*/)
            {
                _userSizingInProgress = false;
            }

            // The window is first moved and sized to the rectangle the system suggests, then its
            // client size is recomputed from the logical size for the new DPI and shrunk to fit
            // the working area. The flag keeps these programmatic size changes from being written
            // back as a logical size.
            if (m.Msg == 0x02E0 /*WM_DPICHANGED*/)
            {
                // wParam の低 16 bit を新しい DPI として扱い、無効値なら 96 とする。
                var newDpi = (int)(m.WParam.ToInt64() & 0xFFFF);
                // A zero low word is read as 96.
                if (newDpi <= 0) newDpi = BaseDpi;

                _suppressBaseSizeSync = true;
                try
                {
                    if (m.LParam != IntPtr.Zero)
                    {
                        var suggested = Marshal.PtrToStructure<Win32.RECT>(m.LParam);
                        Win32.SetWindowPos(
                            Handle,
                            IntPtr.Zero,
                            suggested.Left,
                            suggested.Top,
                            suggested.Right - suggested.Left,
                            suggested.Bottom - suggested.Top,
                            0x0214u /* SWP_NOZORDER | SWP_NOACTIVATE | SWP_NOOWNERZORDER */);
                    }

                    ApplyScaleIfNeeded(newDpi);
                    ClampSizeToWorkingArea();
                }
                finally
                {
                    _suppressBaseSizeSync = false;
                }

                // Returning without calling the base WndProc keeps WinForms from running its own
                // handling of this message.
                m.Result = IntPtr.Zero;
                return;
            }

            if (m.Msg == 0x0084 /*WM_NCHITTEST*/)
            {
                // Example: at 120 DPI the band is Round(8 * 120 / 96) = 10 pixels.
                var grip = (int)Math.Round(ResizeGripDip * DeviceDpi / (double)BaseDpi);
                var lp = (long)m.LParam;
                // The coordinates are read as signed 16-bit values so positions on monitors left
                // of or above the primary one stay negative.
                var screenX = (int)(short)(lp & 0xFFFF);
                var screenY = (int)(short)((lp >> 16) & 0xFFFF);
                var clientPoint = PointToClient(new System.Drawing.Point(screenX, screenY));

                var hit = GetResizeHitTest(ClientRectangle, clientPoint, grip);
                // A non-zero code makes the system show the resize cursor and resize from that
                // edge; points outside every band go to the base handling.
                if (hit != 0)
                {
                    m.Result = (IntPtr)hit;
                    return;
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// A null child is ignored, and any previous content is removed first. The child becomes a
        /// non-top-level, borderless form that fills the content panel.
        /// </summary>
        public void SetContent(Form child)
        {
            if (child is null)
            {
                return;
            }

            _content.Controls.Clear();
            child.TopLevel = false;
            child.FormBorderStyle = FormBorderStyle.None;
            child.Dock = DockStyle.Fill;
            // 埋め込み Form の MinimumSize がシェルを広げる原因にならないよう無効化する
            child.MinimumSize = Size.Empty;
            _content.Controls.Add(child);
            child.Show();
            child.BringToFront();
            Activate();

            // 中身（React UserForm）が閉じたらシェルも一緒に閉じ、
            // タイトルバーだけが残る状態を防ぐ
            child.FormClosed += (_, _) =>
            {
                // The close is posted through BeginInvoke so the shell closes after the child's
                // close event has returned; nothing is posted once the shell is disposed.
                if (!IsDisposed)
                {
                    BeginInvoke(new Action(Close));
                }
            };
        }

        public void SetTitle(string title)
        {
            // A blank or whitespace title falls back to the default label text; the label is
            // updated only when it exists.
            var next = string.IsNullOrWhiteSpace(title) ? "あわさびガードマクロ" : title;
            Text = next;
            if (!_chromeless)
            {
                _titleLabel.Text = next;
            }
        }

        /// <summary>
        /// Can be called again on a shown window: scaling, clamping, centering and Z-order are
        /// redone, and Show runs only while the window is hidden. The DPI comes from the owner when
        /// it is a live window, and is 96 otherwise.
        /// </summary>
        public void ShowCentered(IntPtr ownerHwnd)
        {
            _ownerHwnd = ownerHwnd;
            // サイズと位置は所有者の DPI に合わせて確定し、表示前にクランプする。
            var dpi = BaseDpi;
            if (_ownerHwnd != IntPtr.Zero && Win32.IsWindow(_ownerHwnd))
            {
                dpi = Win32.GetDpiForWindow(_ownerHwnd);
            }
            ApplyScaleIfNeeded(dpi);
            ClampSizeToWorkingArea();
            CenterToOwner();

            if (!Visible)
            {
                if (_ownerHwnd != IntPtr.Zero)
                {
                    // Showing with the owner handle makes this window owned by it.
                    Show(new Elsa.Windows.WordWindowHandle(_ownerHwnd));
                }
                else
                {
                    Show();
                }
            }

            // TopMost は上げず、所有者の直後の Z オーダーに置く。
            TopMost = false;
            if (_ownerHwnd != IntPtr.Zero)
            {
                // The owner is passed as the window to insert after, with size and position
                // unchanged.
                Win32.SetWindowPos(Handle, _ownerHwnd, 0, 0, 0, 0, 0x0203u /* SWP_NOSIZE | SWP_NOMOVE | SWP_NOOWNERZORDER */);
            }
            BringToFront();
            Activate();
        }

        /// <summary>
        /// DPI に応じてクライアント・タイトル・フォント・コンテンツパディングを再計算する。
        /// 同じ DPI で繰り返し計算しないよう <see cref="_appliedDpi"/> を記録する。
        /// </summary>
        private void ApplyScaleIfNeeded(int dpi)
        {
            if (dpi <= 0) dpi = BaseDpi;
            if (_appliedDpi == dpi) return;

            _appliedDpi = dpi;
            var scale = dpi / (double)BaseDpi;

            var nextClient = new Size(
                (int)Math.Round(_baseClientWidthDip * scale),
                (int)Math.Round(_baseClientHeightDip * scale));
            if (ClientSize.Width != nextClient.Width || ClientSize.Height != nextClient.Height)
            {
                ClientSize = nextClient;
            }

            if (!_chromeless)
            {
                _titleBar.Height = (int)Math.Round(36 * scale);
                _titleBar.Padding = new Padding(
                    (int)Math.Round(12 * scale),
                    (int)Math.Round(6 * scale),
                    (int)Math.Round(12 * scale),
                    (int)Math.Round(6 * scale));

                var rowHeight = _titleBar.Height - _titleBar.Padding.Vertical;
                _closeButton.Width = rowHeight;
                _closeButton.Height = rowHeight;

                // The old font is disposed only after the label holds the new one.
                var titleFont = _titleLabel.Font;
                _titleLabel.Font = new Font(
                    SystemFonts.MessageBoxFont!.FontFamily,
                    10.5f * (float)scale,
                    FontStyle.Bold);
                titleFont.Dispose();
            }

            // Applies to chromeless shells too.
            Padding = new Padding((int)Math.Round(8 * scale));
            Invalidate(true);
        }

        /// <summary>
        /// With no owner the window is centered in the working area; otherwise it is centered on
        /// the owner's window rectangle, then clamped to the working area. If the owner's rectangle
        /// cannot be read, the location stays as it is.
        /// </summary>
        private void CenterToOwner()
        {
            var wa = GetTargetWorkingArea();

            if (_ownerHwnd == IntPtr.Zero)
            {
                Location = ClampLocationToWorkingArea(
                    new System.Drawing.Point(
                        wa.Left + (wa.Width - Width) / 2,
                        wa.Top + (wa.Height - Height) / 2),
                    wa);
                return;
            }

            if (Win32.GetWindowRect(_ownerHwnd, out var r))
            {
                var x = r.Left + ((r.Right - r.Left) - Width) / 2;
                var y = r.Top + ((r.Bottom - r.Top) - Height) / 2;
                Location = ClampLocationToWorkingArea(new System.Drawing.Point(x, y), wa);
            }
        }

        /// <summary>
        /// 大きすぎるダイアログが画面外にはみ出さないように縮小する。
        /// 作業領域に対して幅・高さとも 16px の余白を確保する。
        /// </summary>
        private void ClampSizeToWorkingArea()
        {
            // ユーザー操作中はエッジドラッグに任せる。
            if (_userSizingInProgress) return;

            // Example: a 1380x1140 window on a 1366x728 working area becomes 1350x712. A window
            // that already fits is not touched, and the window is never enlarged.
            var wa = GetTargetWorkingArea();
            var margin = 16;
            // Max(1, ...) keeps the size positive on a working area of 16 pixels or less.
            var maxWidth = Math.Max(1, wa.Width - margin);
            var maxHeight = Math.Max(1, wa.Height - margin);

            // 現在サイズが画面を超えていれば、プログラマティックに縮小
            var nextWidth = Math.Min(Width, maxWidth);
            var nextHeight = Math.Min(Height, maxHeight);

            if (nextWidth != Width || nextHeight != Height)
            {
                Size = new Size(nextWidth, nextHeight);
            }
        }

        private System.Drawing.Rectangle GetTargetWorkingArea()
        {
            // Uses the monitor containing the owner's center, falling back to the primary screen
            // and then to the screen at point (0, 0).
            if (_ownerHwnd != IntPtr.Zero && Win32.IsWindow(_ownerHwnd)
                && Win32.GetWindowRect(_ownerHwnd, out var r))
            {
                return Screen.FromPoint(new System.Drawing.Point((r.Left + r.Right) / 2, (r.Top + r.Bottom) / 2)).WorkingArea;
            }

            return Screen.PrimaryScreen?.WorkingArea ?? Screen.GetWorkingArea(System.Drawing.Point.Empty);
        }

        private System.Drawing.Point ClampLocationToWorkingArea(System.Drawing.Point desired, System.Drawing.Rectangle workingArea)
        {
            // When the window is wider or taller than the area, maxX or maxY falls below the
            // area's left or top edge and the outer Max wins, keeping the left or top edge on
            // screen. E.g. area left 0, right 1000 and width 1200: maxX is -200 and x becomes 0.
            var maxX = workingArea.Right - Width;
            var maxY = workingArea.Bottom - Height;
            var x = Math.Max(workingArea.Left, Math.Min(desired.X, maxX));
            var y = Math.Max(workingArea.Top, Math.Min(desired.Y, maxY));
            return new System.Drawing.Point(x, y);
        }

        /// <summary>
        /// <c>WM_NCHITTEST</c> 用に、端・角のヒットテスト値を返す。
        /// </summary>
        private static int GetResizeHitTest(System.Drawing.Rectangle rect, System.Drawing.Point point, int grip)
        {
            // Corners are tested before edges, so a point inside two bands gets the corner code.
            // E.g. client 920x760 with grip 8: (3, 3) gives 13, (500, 755) gives 15 and (500, 300)
            // gives 0.
            var left = point.X <= rect.Left + grip;
            var right = point.X >= rect.Right - grip;
            var top = point.Y <= rect.Top + grip;
            var bottom = point.Y >= rect.Bottom - grip;

            if (top && left) return 13;     // HTTOPLEFT
            if (top && right) return 14;    // HTTOPRIGHT
            if (bottom && left) return 16;  // HTBOTTOMLEFT
            if (bottom && right) return 17; // HTBOTTOMRIGHT
            if (left) return 10;            // HTLEFT
            if (right) return 11;           // HTRIGHT
            if (top) return 12;             // HTTOP
            if (bottom) return 15;          // HTBOTTOM
            return 0;                       // HTNOWHERE
        }

        /// <summary>
        /// ユーザーによるリサイズ時だけ、現在の ClientSize を適用中の DPI で割り戻し、
        /// 論理ベースサイズへ書き戻す。
        /// WM_DPICHANGED の処理中は _suppressBaseSizeSync で抑止する。
        /// </summary>
        private void UpdateBaseClientSizeFromCurrent()
        {
            // Skipped during DPI handling, before a handle exists and when minimized or maximized,
            // where the client size is not a chosen normal size.
            if (_suppressBaseSizeSync || !IsHandleCreated || WindowState != FormWindowState.Normal)
            {
                return;
            }

            // Example: at 144 DPI a dragged client of 1200x900 is stored as 800x600, which
            // ApplyScaleIfNeeded turns back into 800x600 at 96 DPI.
            var scale = (_appliedDpi > 0 ? _appliedDpi : BaseDpi) / (double)BaseDpi;
            if (scale <= 0d) scale = 1d;

            // ユーザーが決めたサイズ = 現在実ピクセル値
            // 逆算して DPI 96 時の論理値をベースに記録する
            _baseClientWidthDip = Math.Max(1d, ClientSize.Width / scale);
            _baseClientHeightDip = Math.Max(1d, ClientSize.Height / scale);
        }
    }
}
