namespace Elsa.Forms.Constants;

/// <summary>
/// Keys of the add-in's appSettings (app.config).
/// </summary>
public static class ConfigKey
{
    /// <summary>
    /// Base URL of the Mellatia save form's page.
    /// </summary>
    public const string TaskPaneFormUrl = "TaskPaneFormUrl";
}
