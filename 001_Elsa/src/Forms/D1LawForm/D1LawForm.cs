using System;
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
    public sealed class D1LawForm : PageTaskPaneForm
    {
        /// <summary>
        /// The page, relative to the add-in's folder.
        /// </summary>
        private const string PageEntry = "d1law/index.html";

        /// <summary>
        /// From the page: {type, payload: {houCd, ichiKey, email}}; email may be left out.
        /// </summary>
        private const string OpenArticleMessageType = "openD1FreeArticle";

        public D1LawForm(ExceptionCatcher exceptionCatcher) : base(exceptionCatcher, PageEntry)
        {
            Text = "D1-Law";
        }

        protected override void HandleMessage(string messageType, string jsonString)
        {
            if (messageType != OpenArticleMessageType)
            {
                return;
            }

            var payload = JObject.Parse(jsonString).GetValue("payload", StringComparison.OrdinalIgnoreCase) as JObject;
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
