namespace Elsa.Forms.Mellatia;

/// <summary>
/// Mellatia forms a task pane can show (MellatiaTaskPaneBase.FormName); each value is the member's
/// own name.
/// </summary>
public static class FormTypes
{
    public const string ArticleMellatia = "ArticleMellatia";
}
