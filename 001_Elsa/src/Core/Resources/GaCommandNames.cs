namespace Elsa.Core.Resources;

/// <summary>
/// Feature names recorded for ribbon clicks, one per ribbon command.
/// </summary>
public static class GaCommandNames
{
    /// <summary>
    /// Each value is the feature name recorded for one command. Changing a string separates new
    /// clicks from earlier ones under the old name.
    /// </summary>
    public const string ToggleAddin = "toggle_addin";
    public const string OpenBetaFeatureGuide = "open_beta_feature_guide";
    public const string OpenHelpSupport = "open_help_support";
    public const string OpenManualPdf = "open_manual_pdf";
    public const string OpenMarketplace = "open_marketplace";
    public const string RefreshToken = "refresh_token";
    /// <summary>
    /// A toggle records one name for both directions; the new state goes into its own attribute,
    /// which starts with ResourceStrings.TelemetryValuePrefix.
    /// </summary>
    public const string ToggleAutoUpdate = "toggle_auto_update";
    public const string OpenUpdate = "open_update";
    public const string OpenPrivacyPolicy = "open_privacy_policy";
    public const string OpenNotebook = "open_notebook";
    public const string OpenManual = "open_manual";
    public const string OpenSupportSite = "open_support_site";
    public const string OpenLicenseKeyInput = "open_license_key_input";
    public const string Logout = "logout";
    public const string OpenZenlalioMacro = "open_zenlalio_macro";
    public const string OpenMonitoringSettings = "open_monitoring_settings";
    public const string OpenHlink = "open_hlink";
    public const string OpenStyleProofreading = "open_style_proofreading";
    public const string OpenSharePoint = "open_sharepoint";
    public const string OpenPasswordList = "open_password_list";
    public const string OpenNumberingSequenceCheck = "open_numbering_sequence_check";
    public const string OpenElda = "open_elda";
    public const string OpenD31Law = "open_d31_law";
    public const string OpenPassiveVoice = "open_passive_voice";
    public const string OpenLicenseKeyManagement = "open_license_key_management";
    public const string ToggleOfflineMode = "toggle_offline_mode";
    public const string ToggleAutoRenumberReferences = "toggle_auto_renumber_references";
    public const string OpenBox = "open_box";
    public const string OpenSimilaritySearch = "open_similarity_search";
    public const string ShowWelcomePage = "show_welcome_page";
    public const string ToggleOverlay = "toggle_overlay";
}
