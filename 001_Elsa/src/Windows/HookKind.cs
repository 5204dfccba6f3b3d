namespace Elsa.Windows;

/// <summary>
/// WindowsHook is 0, so it is the default when no kind is set.
/// </summary>
public enum HookKind
{
    /// <summary>
    /// SetWindowHook
    /// </summary>
    WindowsHook,

    /// <summary>
    /// SetWinEvent
    /// </summary>
    WinEvent
}
