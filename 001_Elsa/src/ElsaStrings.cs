namespace Elsa;

/// <summary>
/// Titles the add-in shows.
/// </summary>
public static class ElsaStrings
{
    /// <summary>
    /// Title of the Elda task pane and its form.
    /// </summary>
    public const string ELDA_TASK_PANE_TITLE = "Elda";
}
