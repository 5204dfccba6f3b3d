namespace Elsa.Windows;

/// <summary>
/// DPI messages the add-in's windows react to.
/// </summary>
public static class DpiManager
{
    /// <summary>
    /// Sent to a window when its DPI changes (it moved to a monitor of another scale); the low word
    /// of WParam is the new DPI.
    /// </summary>
    public const int WM_DPICHANGED = Win32.WM_DPICHANGED;
}
