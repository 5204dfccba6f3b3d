/*
 * Shows a modal dialog that collects a non-blank team comment, optionally labelled with the text
 * the comment is anchored to. TryPrompt builds the form, shows it modally, and hands back the
 * typed text only when the dialog closes with OK and the text holds something other than
 * whitespace. The OK button follows the text box: it is enabled only while the text is non-blank.
 * Escape and the Cancel button close the dialog without a result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Elsa.Forms.TeamCommentForm
{
    public sealed class TeamCommentInputForm : Form
    {
        private readonly Button cancelButton;
        private readonly Button okButton;
        private readonly TextBox textBox;

        /// <summary>
        /// Lays out a fixed 440x240 dialog with absolute control positions, so resizing any control
        /// means moving the ones below or beside it by hand.
        /// </summary>
        private TeamCommentInputForm(string anchorText, string initialText)
        {
            Text = $@"{TeamCommentsPresentation.Brand} – {TeamCommentsPresentation.InputDialogTitle}";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(440, 240);
            Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 9F);

            // With a null or empty anchor the label stays blank instead of showing the prefix
            // alone.
            var anchorLabel = new Label
            {
                AutoEllipsis = true,
                ForeColor = Color.FromArgb(103, 112, 127),
                Location = new Point(12, 12),
                Size = new Size(416, 18),
                Text = string.IsNullOrEmpty(anchorText)
                    ? string.Empty
                    : $@"{TeamCommentsPresentation.InputDialogAnchorPrefix}{anchorText}"
            };

            var hintLabel = new Label
            {
                AutoEllipsis = true,
                ForeColor = Color.FromArgb(103, 112, 127),
                Location = new Point(12, 32),
                Size = new Size(416, 18),
                Text = TeamCommentsPresentation.InputDialogHint
            };

            // AcceptsReturn makes Enter insert a line break in the text box instead of pressing
            // the accept button, so multi-line comments are possible.
            this.textBox = new TextBox
            {
                AcceptsReturn = true,
                Location = new Point(12, 54),
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Size = new Size(416, 136),
                Text = initialText
            };

            this.okButton = new Button
            {
                DialogResult = DialogResult.OK,
                Location = new Point(264, 200),
                Size = new Size(80, 28),
                Text = TeamCommentsPresentation.InputDialogAction
            };

            this.cancelButton = new Button
            {
                DialogResult = DialogResult.Cancel,
                Location = new Point(350, 200),
                Size = new Size(80, 28),
                Text = TeamCommentsPresentation.InputDialogCancel
            };

            Controls.Add(anchorLabel);
            Controls.Add(hintLabel);
            Controls.Add(this.textBox);
            Controls.Add(this.okButton);
            Controls.Add(this.cancelButton);

            AcceptButton = this.okButton;
            CancelButton = this.cancelButton;

            // The handler is attached only after Text is assigned, so the starting state is set
            // here by hand; for example, an initial text of "  " leaves OK disabled.
            this.okButton.Enabled = !string.IsNullOrWhiteSpace(initialText);
            this.textBox.TextChanged += OnTextChanged;
        }

        public static bool TryPrompt(IWin32Window owner, string anchorText, string initialText, out string text)
        {
            text = string.Empty;

            using (var form = new TeamCommentInputForm(anchorText, initialText))
            {
                // A null owner shows the dialog without a parent window.
                var result = owner == null ? form.ShowDialog() : form.ShowDialog(owner);

                // Checks the text again so a blank comment never yields true, whatever closed the
                // dialog with OK.
                if (result != DialogResult.OK || string.IsNullOrWhiteSpace(form.textBox.Text))
                {
                    return false;
                }

                // The text is returned as typed, without trimming, and is read before the using
                // block disposes the form.
                text = form.textBox.Text;
                return true;
            }
        }

        /// <summary>
        /// Runs on every edit so OK is enabled exactly when the text contains a non-whitespace
        /// character.
        /// </summary>
        private void OnTextChanged(object sender, System.EventArgs e)
        {
            this.okButton.Enabled = !string.IsNullOrWhiteSpace(this.textBox.Text);
        }
    }
}
