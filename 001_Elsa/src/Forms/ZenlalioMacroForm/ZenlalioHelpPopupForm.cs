using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// The small help popup of one help kind, shown next to the help icon it explains without
    /// taking the focus. ZenlalioHelpPopupController creates, places, hides and disposes it.
    /// </summary>
    public sealed class ZenlalioHelpPopupForm : Form
    {
        private const int BaseDpi = 96;
        private const int GapDip = 4;

        /// <summary>
        /// The font made for the last DPI, disposed when replaced and with the form.
        /// </summary>
        private Font? _font;

        private readonly Label _text = new()
        {
            AutoSize = true,
            ForeColor = Color.FromArgb(44, 36, 29),
            BackColor = Color.Transparent,
        };

        public ZenlalioHelpPopupForm(ZenlalioHelpPopupKind kind)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.FromArgb(255, 252, 246);
            _text.Text = TextOf(kind);
            Controls.Add(_text);
        }

        /// <summary>
        /// Shown without activation, so the page keeps the focus.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        private static string TextOf(ZenlalioHelpPopupKind kind) => kind switch
        {
            ZenlalioHelpPopupKind.Rank => Strings.ZenlalioHelpRank,
            ZenlalioHelpPopupKind.Reindex => Strings.ZenlalioHelpReindex,
            ZenlalioHelpPopupKind.ContractClause => Strings.ZenlalioHelpContractClause,
            ZenlalioHelpPopupKind.ContractClauseReverse => Strings.ZenlalioHelpContractClauseReverse,
            ZenlalioHelpPopupKind.DeleteLineBreaks => Strings.ZenlalioHelpDeleteLineBreaks,
            ZenlalioHelpPopupKind.DisableTrackFormatting => Strings.ZenlalioHelpDisableTrackFormatting,
            ZenlalioHelpPopupKind.ConfigureRank => Strings.ZenlalioHelpConfigureRank,
            ZenlalioHelpPopupKind.RepairNumberingRanks => Strings.ZenlalioHelpRepairNumberingRanks,
            _ => Strings.ZenlalioHelpMacro,
        };

        /// <summary>
        /// Sizes the popup for the DPI and shows it below the anchor (a screen rectangle), or above
        /// it when there is no room below, kept inside the anchor's working area.
        /// </summary>
        public void ShowAtAnchor(Rectangle anchor, int dpi)
        {
            if (IsDisposed)
            {
                return;
            }

            var scale = (dpi > 0 ? dpi : BaseDpi) / (double)BaseDpi;
            int Scaled(int dip) => (int)Math.Round(dip * scale);
            var oldFont = _font;
            _font = new Font(SystemFonts.MessageBoxFont!.FontFamily, (float)(12 * scale), GraphicsUnit.Pixel);
            _text.Font = _font;
            oldFont?.Dispose();

            _text.MaximumSize = new Size(Scaled(280), 0);
            Padding = new Padding(Scaled(10));
            PerformLayout();

            var area = Screen.FromRectangle(anchor).WorkingArea;
            var gap = Scaled(GapDip);
            var top = anchor.Bottom + gap + Height <= area.Bottom ? anchor.Bottom + gap : anchor.Top - gap - Height;
            var left = Math.Max(area.Left, Math.Min(anchor.Left, area.Right - Width));
            Location = new Point(left, Math.Max(area.Top, top));

            if (!Visible)
            {
                Show();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _font?.Dispose();
                _font = null;
            }
        }

        public void HidePopup()
        {
            if (!IsDisposed && Visible)
            {
                Hide();
            }
        }
    }
}
