/*
 * Asks the user, through a Yes/No message box, whether to record a newly detected document
 * password, and returns the password to save through the out parameter. If the user agrees and a
 * non-blank password was captured from the native dialog, that password is used directly.
 * Otherwise a modal form asks the user to type it. A result of false means the user declined or
 * cancelled, and passwordToSave is then empty.
 */
using System;
using System.Windows.Forms;
using Elsa.Authentication.Storage;
using Microsoft.Extensions.Logging;

namespace Elsa.Services.PasswordManager;

public sealed class MessageBoxPasswordSavePrompt : IPasswordSavePrompt
{
    private readonly ILogger? _logger;

    public MessageBoxPasswordSavePrompt(ILogger? logger = null)
    {
        this._logger = logger;
    }

    public bool TryGetPasswordToSave(string filePath, DocumentPasswordKind kind, string? observedPassword, out string passwordToSave)
    {
        // Every path must assign the out parameter, so it starts empty and stays empty on each
        // false return.
        passwordToSave = string.Empty;
        // Any kind other than WordProtection gets the open-password label.
        var kindLabel = kind == DocumentPasswordKind.WordProtection ? "保护编辑密码" : "文档打开密码";
        var result = MessageBox.Show(
            $"检测到尚未记录的{kindLabel}。\r\n是否立即记录该密码到本机密码管理器？\r\n\r\n文件：{filePath}",
            "插件密码管理器",
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Question);

        // Any result other than Yes counts as a refusal, including closing the box.
        if (result != DialogResult.Yes)
        {
            this._logger?.LogDebug("用户选择不记录检测到的密码");
            return false;
        }

        // A whitespace-only capture counts as no capture and falls through to manual entry.
        if (!string.IsNullOrWhiteSpace(observedPassword))
        {
            passwordToSave = observedPassword!;
            this._logger?.LogDebug("使用从原生对话框捕获的密码");
            return true;
        }

        // The using disposes the modal form once ShowDialog returns, because closing a form shown
        // with ShowDialog does not dispose it.
        using var form = new PasswordInputForm(filePath, kindLabel);
        // The whitespace test repeats the OK-button check, so an OK result never yields a blank
        // password.
        if (form.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(form.Password))
        {
            passwordToSave = form.Password;
            this._logger?.LogDebug("用户手动输入了密码");
            return true;
        }

        this._logger?.LogDebug("用户取消了手动输入");
        return false;
    }

    /// <summary>
    /// A fixed-size modal form with a masked text box. Its OK button refuses to close the form
    /// while the box is blank.
    /// </summary>
    private sealed class PasswordInputForm : Form
    {
        private readonly TextBox _textBox;

        public PasswordInputForm(string filePath, string kindLabel)
        {
            this.Text = "插件密码管理器";
            this.Width = 560;
            this.Height = 210;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;

            var descLabel = new Label
            {
                Left = 12,
                Top = 12,
                Width = 520,
                Height = 40,
                Text = $"未于原生弹窗内容中捕获到 {kindLabel}，请手动输入以记录：\r\n{filePath}"
            };
            this.Controls.Add(descLabel);

            var passwordLabel = new Label
            {
                Left = 12,
                Top = 70,
                Width = 120,
                Text = "密码："
            };
            this.Controls.Add(passwordLabel);

            this._textBox = new TextBox
            {
                Left = 140,
                Top = 66,
                Width = 392,
                UseSystemPasswordChar = true
            };
            this.Controls.Add(this._textBox);

            // Because DialogResult is OK, a click closes the form unless OnOkButtonClick resets
            // the result.
            var okButton = new Button
            {
                Left = 376,
                Top = 110,
                Width = 75,
                Text = "确定",
                DialogResult = DialogResult.OK
            };
            okButton.Click += OnOkButtonClick;
            this.Controls.Add(okButton);

            var cancelButton = new Button
            {
                Left = 457,
                Top = 110,
                Width = 75,
                Text = "取消",
                DialogResult = DialogResult.Cancel
            };
            this.Controls.Add(cancelButton);

            // Enter activates OK and Esc activates Cancel, so the blank check also runs when Enter
            // is pressed.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// This is read after ShowDialog returns, while the text box still exists because the form
        /// is disposed only afterwards.
        /// </summary>
        public string Password => this._textBox.Text;

        private void OnOkButtonClick(object? sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this._textBox.Text))
            {
                // The button assigns its OK result to the form before raising Click, so resetting
                // it to None here keeps the form open after the warning.
                this.DialogResult = DialogResult.None;
                MessageBox.Show("密码不能为空", "插件密码管理器", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
