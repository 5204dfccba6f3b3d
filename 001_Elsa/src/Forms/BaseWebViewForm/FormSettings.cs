namespace Elsa.Forms.BaseWebViewForm;

/// <summary>
/// What every web page of the add-in is told when it starts (see BaseWebViewForm.BuildInitScript):
/// whether telemetry to OpenTelemetry and to Sentry is on, and the add-in's version.
/// </summary>
public class FormSettings
{
    public bool IsOtelEnabled { get; init; }

    public bool IsSentryEnabled { get; init; }

    public string Version { get; init; } = string.Empty;
}
