namespace Elsa.Analytics;

/// <summary>
/// Element ids recorded for clicks in the vertical menu.
/// </summary>
public static class GaElementIds
{
    /// <summary>
    /// The menu kind recorded for a click on a vertical-menu entry.
    /// </summary>
    public const string ActionMenu = "action_menu";

    /// <summary>
    /// Each value is the id that gets recorded, so changing a string records a new id instead of
    /// renaming the old one.
    /// </summary>
    public const string MenuAddinInfoBasicMode = "menu_addin_info_basic_mode";

    public const string MenuAddinInfoCheckForUpdates = "menu_addin_info_check_for_updates";

    /// <summary>
    /// This is a separate id from MenuAddinInfoCheckForUpdates; the two values never merge in the
    /// records.
    /// </summary>
    public const string MenuAddinInfoCheckUpdates = "menu_addin_info_check_updates";

    public const string MenuAddinInfoConfiguration = "menu_addin_info_configuration";

    public const string MenuAddinInfoIgnorePluginUpdatesSession = "menu_addin_info_ignore_plugin_updates_session";

    public const string MenuAddinInfoIgnorePluginUpdatesToday = "menu_addin_info_ignore_plugin_updates_today";

    public const string MenuAddinInfoLatestUpdates = "menu_addin_info_latest_updates";

    public const string MenuAddinInfoNightlyUpdates = "menu_addin_info_nightly_updates";

    public const string MenuAddinInfoPluginShowLess = "menu_addin_info_plugin_show_less";

    public const string MenuAddinInfoShowSuppressedReasons = "menu_addin_info_show_suppressed_reasons";

    /// <summary>
    /// The ids follow menu_&lt;group&gt;_&lt;entry&gt;, for example menu_help_support for Support
    /// in the help group.
    /// </summary>
    public const string MenuHelpCommunityWarmth = "menu_help_community_warmth";

    public const string MenuHelpCompanionApp = "menu_help_companion_app";

    public const string MenuHelpCrmMentalityProject = "menu_help_crm_mentality_project";

    public const string MenuHelpElsaYoutubeChannel = "menu_help_elsa_youtube_channel";

    public const string MenuHelpKeyboardShortcuts = "menu_help_keyboard_shortcuts";

    public const string MenuHelpReleaseNotes = "menu_help_release_notes";

    public const string MenuHelpSupport = "menu_help_support";

    public const string MenuHelpTalkToUs = "menu_help_talk_to_us";

    public const string MenuHelpUserGuide = "menu_help_user_guide";

    public const string MenuHelpVideoTutorials = "menu_help_video_tutorials";

    public const string MenuSettingsFixProblems = "menu_settings_fix_problems";

    public const string MenuSettingsResetToDefault = "menu_settings_reset_to_default";

    public const string MenuTroubleshootingDiagnostics = "menu_troubleshooting_diagnostics";

    /// <summary>
    /// The diagnostics pages extend menu_troubleshooting_diagnostics with _&lt;page&gt;, so a
    /// prefix match on it covers the entry and all its pages.
    /// </summary>
    public const string MenuTroubleshootingDiagnosticsConnection = "menu_troubleshooting_diagnostics_connection";

    public const string MenuTroubleshootingDiagnosticsEnvironment = "menu_troubleshooting_diagnostics_environment";

    public const string MenuTroubleshootingDiagnosticsExport = "menu_troubleshooting_diagnostics_export";

    public const string MenuTroubleshootingDiagnosticsLogs = "menu_troubleshooting_diagnostics_logs";

    public const string MenuTroubleshootingDiagnosticsOverview = "menu_troubleshooting_diagnostics_overview";

    /// <summary>
    /// Start of the id built from an entry's label when the entry has no id of its own.
    /// </summary>
    public const string VerticalMenuActionItemPrefix = "vertical_menu_item";
}
