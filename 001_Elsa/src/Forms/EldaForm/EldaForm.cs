/*
 * Shows a bundled single-page web app in a task-pane web view by building the whole page as one
 * HTML string. The constructor starts InitAsync without awaiting it, and InitAsync runs
 * InitializeWebappAsync under a static ExceptionCatcher. InitializeWebappAsync finds the asset
 * folder and checks that the CSS, JS and logo files exist. BuildInlinedWebappHtml then turns the
 * logo into a Base64 data URL inside the JS and inlines CSS and JS into the page. If any asset is
 * missing, only an error is logged and the web view is never navigated.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Lib;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.Forms.EldaForm
{
    /// <summary>
    /// EldaForm hosting the embedded web frontend.
    /// </summary>
    public sealed class EldaForm : TaskPaneWebViewForm
    {
        private const string EmbeddedWebappFolder = "elda";
        /// <summary>
        /// Asset paths are fixed and relative to EmbeddedWebappFolder; if the bundle's file names
        /// change, these must change too, or InitializeWebappAsync stops at its missing-file check.
        /// </summary>
        private const string EmbeddedWebappCssRelPath = "assets/index-DXbh6Vp0.css";
        private const string EmbeddedWebappJsRelPath = "assets/index-CF6VS8Qf.js";
        private const string EmbeddedWebappLogoRelPath = "assets/quarario-logo-sDvix1uQ.png";
        /// <summary>
        /// Matched as exact text in the JS by an ordinal Replace; any difference in quoting or
        /// spacing leaves the JS unchanged.
        /// </summary>
        private const string EmbeddedWebappLogoUrlExpression = "``+new URL(`quarario-logo-sDvix1uQ.png`,import.meta.url).href";

        /// <summary>
        /// Static, so every EldaForm shares this catcher for initialization instead of using the
        /// one passed to the constructor.
        /// </summary>
        private static readonly ExceptionCatcher InitExceptionCatcher = new();

        public EldaForm(ExceptionCatcher exceptionCatcher) : base(exceptionCatcher)
        {
            // Not awaited: the constructor returns before the page is built, and any exception is
            // left to InitExceptionCatcher.RunAsync.
            InitAsync();
        }

        /// <summary>
        /// Hides the base member with new; each access asks ElsaLogger for a logger.
        /// </summary>
        private new ILogger _logger =>
            ElsaLogger.Instance.CreateLogger(nameof(EldaForm));

        protected override void InitializeThis()
        {
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = nameof(EldaForm);
            Text = ElsaStrings.ELDA_TASK_PANE_TITLE;
        }

        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = false;
            baseWebView.CreationProperties = null!;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its failures; RunAsync receives any
        /// exception.
        /// </summary>
        private async void InitAsync()
        {
            await InitExceptionCatcher.RunAsync(nameof(InitAsync), InitializeWebappAsync);
        }

        /// <summary>
        /// Load the bundled webapp from the add-in directory, inlining its CSS and JS into the HTML.
        /// </summary>
        private async Task InitializeWebappAsync()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var webappDir = Path.Combine(baseDirectory, EmbeddedWebappFolder);
            // The first choice is an elda folder beside the add-in binaries; the fallback under
            // BaseForms/BaseForms is not checked, so a missing folder surfaces as missing files
            // below.
            if (!Directory.Exists(webappDir))
            {
                webappDir = Path.Combine(baseDirectory, "BaseForms", "BaseForms", EmbeddedWebappFolder);
            }

            var cssPath = Path.Combine(webappDir, EmbeddedWebappCssRelPath);
            var jsPath = Path.Combine(webappDir, EmbeddedWebappJsRelPath);
            var logoPath = Path.Combine(webappDir, EmbeddedWebappLogoRelPath);
            // All three files must exist; if one is missing, nothing is read and no navigation
            // happens.
            if (!File.Exists(cssPath) || !File.Exists(jsPath) || !File.Exists(logoPath))
            {
                _logger?.LogError("Webapp files missing. css={CssPath}, js={JsPath}, logo={LogoPath}", cssPath, jsPath, logoPath);
                return;
            }

            var html = BuildInlinedWebappHtml(cssPath, jsPath, logoPath);
            await NavigateTo(NavigationType.Html, html);
        }

        /// <summary>
        /// Read CSS, JS and the Vite-built logo asset, replace the build-time logo URL expression
        /// in the JS with a Base64 data URL literal, and inline CSS and JS into the style / script tags
        /// of a minimal HTML page.
        /// </summary>
        private static string BuildInlinedWebappHtml(string cssPath, string jsPath, string logoPath)
        {
            var css = File.ReadAllText(cssPath, System.Text.Encoding.UTF8);
            var js = File.ReadAllText(jsPath, System.Text.Encoding.UTF8);

            // Example: a logo file holding bytes 1, 2, 3 yields data:image/png;base64,AQID.
            var logoDataUrl = "data:image/png;base64," + Convert.ToBase64String(File.ReadAllBytes(logoPath));
            js = js.Replace(
                EmbeddedWebappLogoUrlExpression,
                GetJavaScriptStringLiteral(logoDataUrl));

            // The script sits after the root div, so that element already exists when the inline
            // script runs.
            return "<!DOCTYPE html>\n"
                + "<html lang=\"ko\">\n"
                + "  <head>\n"
                + "    <meta charset=\"UTF-8\" />\n"
                + "    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no\" />\n"
                + "    <style>" + GetInlineStyleTagText(css) + "</style>\n"
                + "  </head>\n"
                + "  <body>\n"
                + "    <div id=\"root\"></div>\n"
                + "    <script>" + GetInlineScriptTagText(js) + "</script>\n"
                + "  </body>\n"
                + "</html>\n";
        }

        private static string GetInlineStyleTagText(string css)
        {
            // Keeps the CSS from closing the style element early: a literal </style becomes
            // <\/style.
            return css.Replace("</style", "<\\/style");
        }

        private static string GetInlineScriptTagText(string js)
        {
            // Same guard for the script element: </script in the JS becomes <\/script.
            return js.Replace("</script", "<\\/script");
        }

        /// <summary>
        /// Emit a JavaScript string literal, escaping backslashes and double quotes.
        /// </summary>
        private static string GetJavaScriptStringLiteral(string value)
        {
            // Backslashes are escaped before quotes so the backslashes added for quotes are not
            // doubled; a"b becomes "a\"b". A Base64 data URL contains neither character, so for
            // the logo this only adds the surrounding quotes.
            var escaped = value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"");
            return "\"" + escaped + "\"";
        }
    }
}
