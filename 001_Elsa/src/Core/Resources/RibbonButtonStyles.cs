namespace Elsa.Core.Resources;

/// <summary>
/// Values returned to Office's getStyle callback of a backstage button.
/// </summary>
public static class RibbonButtonStyles
{
    public const string Normal = "normal";

    /// <summary>
    /// The activate button while the add-in is active.
    /// </summary>
    public const string Toggle = "large";

    /// <summary>
    /// The activate button while the add-in is stopped.
    /// </summary>
    public const string ToggleOff = "borderless";
}
