namespace Elsa.Forms.HorizontalMenu;

/// <summary>
/// Action ids of quick-bar rows that HorizontalMenuViewModel treats specially.
/// </summary>
public static class MenuRows
{
    /// <summary>
    /// The comments row, whose icon follows the overlay visibility after each click.
    /// </summary>
    public const string Comments = "Comments";
}
