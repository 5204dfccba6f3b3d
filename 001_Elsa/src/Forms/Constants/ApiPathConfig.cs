namespace Elsa.Forms.Constants;

/// <summary>
/// Paths appended to a configured base URL.
/// </summary>
public static class ApiPathConfig
{
    /// <summary>
    /// The Mellatia save form's page, under <see cref="ConfigKey.TaskPaneFormUrl"/>.
    /// </summary>
    public const string EditableForms = "/editable-forms";
}
