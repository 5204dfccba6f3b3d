namespace Elsa.Analytics;

/// <summary>
/// Screen names recorded as the location of a click.
/// </summary>
public static class GaScreenName
{
    /// <summary>
    /// The vertical menu, under the location name VerticalMenuControl records for its own buttons.
    /// </summary>
    public const string VerticalMenu = "逆引きメニュー";
}
