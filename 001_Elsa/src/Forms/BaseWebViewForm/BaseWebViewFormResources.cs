namespace Elsa.Forms.BaseWebViewForm;

/// <summary>
/// Strings of the settings form (SettingForm): its name, its page, the message types its page
/// posts (each the member's name after the prefix), the script that hands the page the diff viewer
/// setting, and its log texts.
/// </summary>
public static class BaseWebViewFormResources
{
    public const string DiffFormName = "DiffForm";

    /// <summary>
    /// Shown for a missing value in the log.
    /// </summary>
    public const string NA = "N/A";

    /// <summary>
    /// The settings page, relative to the add-in's folder.
    /// </summary>
    public const string SettingFormEntryPath = "settings/index.html";

    /// <summary>
    /// With a debugger attached the page is taken from the web folder under the virtual host.
    /// </summary>
    public const string WebView2UrlProtocol = "https://" + ElsaWebView2Constant.VirtualHostName;

    public const string WebViewDirectory = "web";

    public const string WebViewMessageType_RequestDiff = "RequestDiff";

    public const string WebViewMessageType_RequestSetDiffViewerSwapLeftRight = "RequestSetDiffViewerSwapLeftRight";

    /// <summary>
    /// The script handing the page the swap setting, before and after the value: the same
    /// DiffViewerSettings message the diff viewer form sends.
    /// </summary>
    public const string LoadDiffJsStart = "window.receiveMessage({ type: 'DiffViewerSettings', payload: { swapLeftRight: ";

    public const string LoadDiffJsEnd = " } });";

    // Log texts.
    public const string ErrorLoadingDiffData = "Error loading the diff data: {Message}";

    public const string DebugHandlingDiffViewerMouseObtainFocus = "Handling the diff viewer swap setting: ThreadId={ThreadId}, SyncContext={SyncContext}";

    public const string DebugSwapLeftRightValue = "Diff viewer swap left/right: {SwapLeftRight}";

    public const string ErrorHandlingDiffViewerMouseObtainFocus = "Failed to handle the diff viewer swap setting";
}
