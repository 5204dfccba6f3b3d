using System;
using System.Drawing;
using System.Windows.Forms;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Lib;
using Elsa.Utils;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Elsa.Forms.D1LawForm
{
    /// <summary>
    /// The D1-Law pane: shows its page, and opens in itself the d1-free.net article the page asks
    /// for (the link D1FreeUrlHelper builds).
    /// </summary>
    public sealed class D1LawForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// The page, relative to the add-in's folder.
        /// </summary>
        private const string PageEntry = "d1law/index.html";

        /// <summary>
        /// From the page: {type, payload: {houCd, ichiKey, email}}; email may be left out.
        /// </summary>
        private const string OpenArticleMessageType = "openD1FreeArticle";

        public D1LawForm(ExceptionCatcher exceptionCatcher) : base(exceptionCatcher)
        {
            InitAsync();
        }

        protected override void InitializeThis()
        {
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = nameof(D1LawForm);
            Text = "D1-Law";
        }

        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = false;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        private async void InitAsync()
        {
            await ExceptionCatcher.RunAsync(nameof(InitAsync), () => NavigateTo(NavigationType.Path, PageEntry));
        }

        public override void MessageReceived(string jsonString)
        {
            var message = JObject.Parse(jsonString);
            if ((string?)message.GetValue("type", StringComparison.OrdinalIgnoreCase) != OpenArticleMessageType)
            {
                return;
            }

            var payload = message.GetValue("payload", StringComparison.OrdinalIgnoreCase) as JObject;
            string? url;
            try
            {
                url = D1FreeUrlHelper.CreateUrl(
                    (string?)payload?["houCd"] ?? string.Empty,
                    (string?)payload?["ichiKey"] ?? string.Empty,
                    (string?)payload?["email"] ?? string.Empty);
            }
            catch (D1FreeUrlHelper.D1FreeUrlException ex)
            {
                _logger?.LogWarning("Failed to generate d1-free.net URL: {Message}", ex.Message);
                return;
            }

            if (url is not null)
            {
                _ = ExceptionCatcher.RunAsync(OpenArticleMessageType, () => NavigateTo(NavigationType.URL, url));
            }
        }
    }
}
