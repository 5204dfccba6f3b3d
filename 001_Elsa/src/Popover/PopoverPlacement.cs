namespace Elsa.Popover;

/// <summary>
/// Above is the zero value, so it is the default placement.
/// </summary>
public enum PopoverPlacement
{
    /// <summary>
    /// 上
    /// </summary>
    Above,

    /// <summary>
    /// 右
    /// </summary>
    Right
}
