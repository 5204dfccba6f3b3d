// Stand-in for Microsoft.Web.WebView2.Core.CoreWebView2Settings (WebView2 SDK): the page settings
// the add-in sets; with no browser engine they are only kept.
namespace Microsoft.Web.WebView2.Core
{
    /// <summary>Settings of one page.</summary>
    public class CoreWebView2Settings
    {
        /// <summary>The developer tools can be opened.</summary>
        public bool AreDevToolsEnabled { get; set; } = true;

        /// <summary>alert / confirm / prompt show the browser's own dialogs.</summary>
        public bool AreDefaultScriptDialogsEnabled { get; set; } = true;
    }
}
