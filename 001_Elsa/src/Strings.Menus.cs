/*
 * Gathers the fixed English texts for the add-in's own menu entries as const strings. Despite the
 * Get prefix, each is a field, not a method, so nothing is computed at run time and the text is
 * compiled into every place that uses it.
 */
namespace Elsa;

/// <summary>
/// Titles and texts of the add-in's own menu (Forms/VerticalMenu/VerticalMenuModel).
/// </summary>
internal static partial class Strings
{
    public const string GetVersionCheck = "Version check";

    public const string GetCheckForUpdates = "Check for updates";

    public const string GetLatestUpdates = "Latest updates";

    public const string GetNightlyUpdates = "Nightly updates";

    public const string GetIgnorePluginUpdatesToday = "Ignore plugin updates today";

    public const string GetIgnorePluginUpdatesSession = "Ignore plugin updates this session";

    public const string GetShowSuppressedUpdateReasons = "Show suppressed update reasons";

    public const string GetClearCacheAndRestart = "Clear cache and restart";

    public const string GetResetToDefaultSettings = "Reset to default settings";

    public const string GetTroubleshooting = "Troubleshooting";

    public const string GetDiagnostics = "Diagnostics";

    /// <summary>
    /// SideMenuTests requires the Diagnostics entry's five sub-items to show five distinct labels.
    /// Giving any two of those sub-item labels the same text would make that test fail.
    /// </summary>
    public const string GetDiagnosticsLogs = "Logs";

    public const string GetDiagnosticsEnvironment = "Environment";

    public const string GetDiagnosticsConnection = "Connection";

    public const string GetDiagnosticsExport = "Export diagnostics";

    public const string GetCommunityWarmth = "Community";

    public const string GetWebsite = "Website";

    public const string GetCompanionApp = "Companion app";

    public const string GetTalkToUs = "Talk to us";

    public const string GetSupport = "Support";

    public const string GetHelp = "Help";

    public const string GetElsaYoutubeChannel = "Elsa YouTube channel";

    public const string GetVideoTutorials = "Video tutorials";

    public const string GetUserGuide = "User guide";

    public const string GetKeyboardShortcuts = "Keyboard shortcuts";

    public const string GetReleaseNotes = "Release notes";

    public const string GetConfiguration = "Configuration";

    public const string GetBasicMode = "Basic mode";

    public const string GetPluginShowLess = "Show fewer plugins";
}
