namespace Elsa.Models;

/// <summary>
/// Has the same members, in the same order, as MelsanixFeatureStatus.
/// </summary>
public enum MellatiaOrganizationFeatureStatus
{
    Trial,
    Active,
    Canceled,
    TrialEnded
}
