namespace Elsa.Core.Resources;

/// <summary>
/// Texts the ribbon shows or logs.
/// </summary>
public static class ResourceStrings
{
    /// <summary>
    /// The group label starts with this text, followed by the version and then GroupLabelSuffix.
    /// </summary>
    public const string AddinName = "Elsa";

    /// <summary>
    /// Follows "AddinName version" in the group label.
    /// </summary>
    public const string GroupLabelSuffix = "";

    /// <summary>
    /// This is the state label paired with StateLabelStopped; only one of the two is shown,
    /// depending on the toggle state.
    /// </summary>
    public const string StateLabelActivating = "Active";

    public const string StateLabelStopped = "Stopped";

    /// <summary>
    /// The three licence texts cover a missing key, an expired key and a key close to expiry.
    /// </summary>
    public const string RibbonLicenseNotEntered = "No licence key entered";

    public const string RibbonLicenseExpired = "Licence expired";

    public const string RibbonLicenseNearExpired = "Licence expires soon";

    /// <summary>
    /// Put before "true" or "false" in a toggle's telemetry attribute.
    /// </summary>
    public const string TelemetryValuePrefix = "value=";

    /// <summary>
    /// Message template: control id, active, activation in progress, seconds since the last toggle.
    /// </summary>
    public const string LogToggleDebug = "Add-in toggle {ControlId}: active={Active}, busy={Busy}, interval={Interval}s";

    /// <summary>
    /// Logged when a toggle comes in before the debounce interval has passed since the previous
    /// one; that click does not change the state.
    /// </summary>
    public const string LogDebounceGuard = "Add-in toggle ignored: clicked again too soon";

    /// <summary>
    /// Each open-failure text names the pane or form it concerns, so a log line leads back to its
    /// ribbon command.
    /// </summary>
    public const string LogBetaFormActivationFailed = "Failed to open the beta feature guide";

    public const string LogZenlalioMacroOpenFailed = "Failed to open the Zenlalio macro form";

    public const string LogHlinkOpenFailed = "Failed to open the Hlink pane";

    public const string LogSharePointOpenFailed = "Failed to open the SharePoint pane";

    /// <summary>
    /// Logged instead of opening the pane when there is no SharePoint service, which is a different
    /// case from LogSharePointOpenFailed.
    /// </summary>
    public const string LogNoSharePointService = "No SharePoint service is available";

    public const string LogEldaOpenFailed = "Failed to open the Elda pane";

    public const string LogD1LawOpenFailed = "Failed to open the D1-Law pane";

    public const string LogPassiveVoiceOpenFailed = "Failed to open the passive voice pane";

    public const string LogStyleProofreadingOpenFailed = "Failed to open the style proofreading pane";

    public const string LogNumberingCheckOpenFailed = "Failed to open the numbering check pane";

    public const string LogPasswordListOpenFailed = "Failed to open the password list";

    public const string LogTeamCommentFormOpenFailed = "Failed to open the team comment form";

    public const string LogBoxFormOpenFailed = "Failed to open the Box pane";

    public const string LogNotebookOpenFailed = "Failed to open the notebook pane";

    public const string LogOutlineFormOpenFailed = "Failed to open the outline form";

    public const string LogSimilarityCheckOpenFailed = "Failed to open the similarity check";
}
