namespace Elsa.Constants;

// Names the trial alerts (Services/AlertService/TrialEndedAlertEvaluator) build their ids and links
// from, and the plugin values the organisation service sends.

/// <summary>
/// Prefixes of the ids under which shown trial alerts are remembered in the settings.
/// </summary>
public static class Form
{
    public const string ORGANIZATION_TRIAL_ENDED_ALERT_ID_PREFIX = "organization_trial_ended_";

    public const string ORGANIZATION_TRIAL_WARNING_ALERT_ID_PREFIX = "organization_trial_warning_";
}

/// <summary>
/// Paths of the portal, followed by the organisation id.
/// </summary>
public static class Page
{
    public const string ORGANIZATION = "/organizations/";
}

public static class Symbol
{
    public const string UNDERSCORE = "_";

    /// <summary>
    /// Labels of the alerts' link buttons, which open the organisation's portal page.
    /// </summary>
    public const string TRIAL_ENDED_ERROR_BUTTON_LABEL = "Open the portal";

    public const string TRIAL_ENDING_SOON_WARNING_BUTTON_LABEL = "Open the portal";
}

/// <summary>
/// Texts of the trial alerts.
/// </summary>
public static class Message
{
    public const string TRIAL_ENDED = "The trial of this organization has ended.";

    public const string TRIAL_ENDING_SOON = "The trial of this organization ends within 7 days.";
}

/// <summary>
/// Values of an organisation plugin's billing type and status.
/// </summary>
public static class Organization
{
    public static class BillingType
    {
        public const string TRIAL = "TRIAL";
    }

    public static class Status
    {
        public const string ACTIVE = "ACTIVE";
    }
}
