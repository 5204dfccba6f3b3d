namespace Elsa.Forms;

/// <summary>
/// Names shared by the add-in's WebView2 forms and their pages: the virtual host the bundled pages
/// are served from, the global the start-up script sets, the page's mouse events and the license
/// key statuses.
/// </summary>
public static class ElsaWebView2Constant
{
    /// <summary>
    /// Pages given as a path relative to the add-in's folder load from https://app.local/.
    /// </summary>
    public const string VirtualHostName = "app.local";

    /// <summary>
    /// The global object BaseWebViewForm.BuildInitScript sets before the page's own scripts run.
    /// </summary>
    public const string InitScriptGlobalName = "elsaSettings";

    /// <summary>
    /// Types of the mouse events the page posts (MouseEventData): the DOM event names.
    /// </summary>
    public const string MouseDownEventType = "mousedown";

    public const string ClickEventType = "click";

    /// <summary>
    /// Id of the page's title element; pressing it moves the window.
    /// </summary>
    public const string TitleElementId = "title";

    /// <summary>
    /// Status of a license key validation result sent to the page.
    /// </summary>
    public const string LicenseKeyStatusValidated = "validated";

    public const string LicenseKeyStatusDenied = "denied";
}
