namespace Elsa.Constants;

/// <summary>
/// Log texts of the trial alerts (Services/AlertService/TrialEndedAlertNotifier).
/// </summary>
public static class AppLog
{
    /// <summary>
    /// These texts are logged when an alert is held back because no document is open. The
    /// ToastFailed texts name a failure to show the alert.
    /// </summary>
    public const string TrialEndedAlertPendingDocumentOpen = "Trial-ended alert waits until a document is open";

    public const string TrialEndingSoonAlertPendingDocumentOpen = "Trial-ending-soon alert waits until a document is open";

    public const string TrialEndedAlertToastFailed = "Failed to show the trial-ended alert";

    public const string TrialEndingSoonAlertToastFailed = "Failed to show the trial-ending-soon alert";
}
