using System;
using Elsa.Forms.Alert;
using Elsa.Forms.Guide;
using Elsa.Forms.StartupGuide;
using Elsa.Forms.VerticalMenu;

namespace Elsa.Services.WindowLayer;

/// <summary>
/// Keeps the add-in's windows over one Word top-level window in their layers, bottom to top:
/// task-pane overlays, floating UI (the non-activating menu panels), guide cards (startup guide and
/// guide shell), alerts. When a layer of a root window changes, every layer above it is raised
/// again, lowest first, so the last raised ends on top. Each window raises itself through its
/// class's static RequestRaiseZ event, without activation.
/// </summary>
public static class WindowLayerCoordinator
{
    /// <summary>
    /// A task-pane overlay of <paramref name="rootHandle"/> was shown or brought forward: the
    /// floating UI and everything above it are raised over it.
    /// </summary>
    public static void NotifyTaskPaneOverlayChanged(IntPtr rootHandle)
    {
        NonActivatingWindow.RequestRaiseZNow(rootHandle);
        RaiseGuideLayers(rootHandle);
    }

    /// <summary>
    /// A floating panel of <paramref name="rootHandle"/> appeared, moved or closed. With
    /// <paramref name="changedHandle"/> only that panel is raised, otherwise all panels of the
    /// root; the guide cards and alerts then go back above them.
    /// </summary>
    public static void NotifyFloatingUiChanged(IntPtr rootHandle, IntPtr changedHandle = default)
    {
        if (changedHandle != IntPtr.Zero)
            NonActivatingWindow.RequestRaiseSpecificNow(rootHandle, changedHandle);
        else
            NonActivatingWindow.RequestRaiseZNow(rootHandle);

        RaiseGuideLayers(rootHandle);
    }

    /// <summary>
    /// A guide card or alert of <paramref name="rootHandle"/> appeared or closed: the remaining
    /// ones are put back in order, alerts last.
    /// </summary>
    public static void NotifyStartupGuideChanged(IntPtr rootHandle)
    {
        RaiseGuideLayers(rootHandle);
    }

    private static void RaiseGuideLayers(IntPtr rootHandle)
    {
        StartupGuide.RequestRaiseZNow(rootHandle);
        GuideShellWindow.RequestRaiseZNow(rootHandle);
        Alert.RequestRaiseZNow(rootHandle);
    }
}
