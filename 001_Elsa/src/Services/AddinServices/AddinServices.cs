using System;

namespace Elsa.Services.AddinServices;

/// <summary>
/// The add-in's services, created by ThisAddIn at start-up and returned by
/// ThisAddIn.GetAddinServices().
/// </summary>
public partial class AddinServices
{
    /// <summary>
    /// Raised with a Word editor window's handle when that window's position or size changed, so the
    /// floating menus, alerts and guides follow it.
    /// </summary>
    public static event Action<int>? WindowFollowPositionChanged;

    /// <summary>
    /// Tells the floating windows that the editor window with this handle moved.
    /// </summary>
    internal static void NotifyWindowFollowPositionChanged(int editorHwnd)
    {
        WindowFollowPositionChanged?.Invoke(editorHwnd);
    }
}
