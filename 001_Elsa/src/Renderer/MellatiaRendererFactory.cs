using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Plugins;
using Elsa.Services.Dispatcher;
using Elsa.Services.ElsaServer;
using Elsa.Services.NotationUnifyService;
using Elsa.Windows;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Renderer;

/// <summary>
/// Makes the renderer of each document window and finds the one of the window Word has active.
/// </summary>
public static class MellatiaRendererFactory
{
    private static readonly List<MellatiaRenderer> Renderers = new();

    /// <summary>
    /// A renderer for the window (see MellatiaRenderer's constructor), known to GetActiveRenderer
    /// until it is disposed.
    /// </summary>
    public static MellatiaRenderer Create(
        Window window,
        IElsaServerService elsaServerService,
        OverlayVisibilityService overlayVisibilityService,
        IReadOnlyCollection<Feature> enabledFeatures,
        IAddinDispatcherService? dispatcher = null,
        Func<MellatiaRenderer, IEnumerable<IPlugin>>? additionalPlugins = null,
        IDocumentChangeUserEventSource? userEventSource = null,
        MouseDetector? mouseDetector = null,
        INotationUnifyRuleFileStore? notationUnifyRuleFileStore = null)
    {
        var renderer = new MellatiaRenderer(window, elsaServerService, overlayVisibilityService, enabledFeatures, dispatcher,
            additionalPlugins, userEventSource, mouseDetector, notationUnifyRuleFileStore);
        lock (Renderers)
        {
            Renderers.Add(renderer);
        }

        return renderer;
    }

    /// <summary>
    /// The renderer of Word's active window; null when no renderer's window is active, or Word
    /// has no window open.
    /// </summary>
    public static MellatiaRenderer? GetActiveRenderer()
    {
        MellatiaRenderer[] renderers;
        lock (Renderers)
        {
            renderers = Renderers.ToArray();
        }

        if (renderers.Length == 0)
        {
            return null;
        }

        try
        {
            var hwnd = renderers[0].Document.Application.ActiveWindow.Hwnd;
            return renderers.FirstOrDefault(r => r.Window.Hwnd == hwnd);
        }
        catch (COMException)
        {
            return null;
        }
    }

    internal static void Unregister(MellatiaRenderer renderer)
    {
        lock (Renderers)
        {
            Renderers.Remove(renderer);
        }
    }
}
