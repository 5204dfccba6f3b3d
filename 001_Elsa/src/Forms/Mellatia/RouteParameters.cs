namespace Elsa.Forms.Mellatia;

/// <summary>
/// Routes within a Mellatia form (MellatiaTaskPaneBase.RouteParameter); each value is the member's
/// own name.
/// </summary>
public static class RouteParameters
{
    public const string ArticleSearch = "ArticleSearch";
}
