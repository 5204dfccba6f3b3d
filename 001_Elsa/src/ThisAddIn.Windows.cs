using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elsa.Configuration;
using Elsa.Extensions;
using Elsa.Forms.HorizontalMenu;
using Elsa.Forms.VerticalMenu;
using Elsa.Models;
using Elsa.Plugins;
using Elsa.Plugins.Hlink;
using Elsa.Plugins.TeamCommentPlugin;
using Elsa.Renderer;
using Elsa.Services;
using Elsa.Services.AddinServices;
using Elsa.Authentication.Storage;
using Elsa.Forms.Messages;
using Elsa.Services.AlertService;
using Elsa.Services.BoxIntegrationService;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.Hlink;
using Elsa.Services.HTMLRenderer;
using Elsa.Services.MellatiaSavedContextService;
using Elsa.Services.NotationUnifyService;
using Elsa.Services.NumberingSequenceCheckService;
using Elsa.Services.OOXmlParsedDocumentProvider;
using Elsa.Services.OOXmlParserRuntimeFallbackService;
using Elsa.Services.OOXmlParserService;
using Elsa.Services.SharePointIntegrationService;
using Elsa.Services.StartupGuideService;
using Elsa.Services.StyleProofreading;
using Elsa.Services.TeamAssistantGuideService;
using Elsa.Services.ToastService;
using Elsa.UserId;
using Elsa.Services.WebViewManager;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;
using R3;

namespace Elsa;

/// <summary>
/// Word's windows: the events the add-in follows, the per-window services, the backstage, and the
/// guides and alerts that belong to a window.
/// </summary>
public partial class ThisAddIn
{
    /// <summary>
    /// GetAncestor's GA_ROOT: the guides and alerts are kept per top-level window.
    /// </summary>
    private const uint GaRoot = 2;

    /// <summary>
    /// The add-in's registry key is HKCU\Software\{CompanyName}\{AddinName} (the uninstaller removes it).
    /// </summary>
    private const string CompanyName = "NORSADEX";

    /// <summary>
    /// CompanyName and AddinName together make the key path passed to UserIdRepositoryService.
    /// Changing either one points it at a different key.
    /// </summary>
    private const string AddinName = "Elsa";

    private IAlertService? _alertService;
    private ActiveWindowObserver? _activeWindowObserver;
    private MouseDetector? _mouseDetector;
    private DocumentChangeUserEventSource? _userEventSource;
    /// <summary>
    /// This is set before the sources are built, so a source that fails to build is not tried again
    /// for the next window.
    /// </summary>
    private bool _userEventSourcesStarted;
    private IStartupGuideService? _startupGuideService;
    private ITeamAssistantGuideService? _teamAssistantGuideService;
    private NotationUnifyRuleFileStore? _notationUnifyRuleFileStore;

    /// <summary>
    /// Builds the window's services anew (the ribbon's reload).
    /// </summary>
    public void ReloadState(Window window)
    {
        // While the add-in is inactive, the reload does nothing.
        if (AddinActive)
            _addinServices?.ReloadWindow(window);
    }

    /// <summary>
    /// Word's backstage (File view) opened over the active window: its menus hide.
    /// </summary>
    public void OnBackstageMenuShow() => OnBackstageChanged(true);

    public void OnBackstageMenuHide() => OnBackstageChanged(false);

    private void OnBackstageChanged(bool visible)
    {
        // The event carries no window, so it is applied to the active one. With no active window
        // or no handle, the change is dropped.
        var hwnd = _appAdaptor?.TryGetActiveWindow()?.TryGetHwnd();
        if (hwnd != null)
            _addinServices?.OnBackstageChanged(hwnd.Value, visible);
    }

    private AddinServices CreateAddinServices()
    {
        var tokenProvider = _authenticationService.GetTokenProvider();
        // The result may be null, and the MessageDispatcher below is given it as is.
        var toastService = TryCreate(nameof(ToastService), () => ToastService.GetInstance());
        // Beside the settings (SettingsService).
        _notationUnifyRuleFileStore = new NotationUnifyRuleFileStore(System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Strings.AppDataFolderName));
        // The fallback's lambda reads the active window each time it runs, not the window that is
        // active now.
        var webViewManagerService = new WebViewManagerService(
            CustomTaskPanes,
            new UserIdRepositoryService(CompanyName, AddinName, tokenProvider).GetOrCreateUserId(),
            CreateFormSettings(),
            _catcher,
            new MessageDispatcher(tokenProvider, toastService),
            _settings,
            new DpapiPasswordStore(),
            tokenProvider: tokenProvider,
            mellatiaUserInfoService: _mellatiaUserInfoService,
            mellatiaSavedContextService: MellatiaSavedContextService.GetInstance(),
            boxIntegrationService: new BoxIntegrationHttpService(_elsaServerService),
            ooxmlParsedDocumentProvider: new OOXmlParsedDocumentProvider(new OOXmlParserService(),
                new OOXmlParserRuntimeFallbackService(() => _appAdaptor.TryGetActiveWindow()?.Document)),
            styleProofreadingService: new StyleProofreadingService(),
            numberingSequenceCheckService: new NumberingSequenceCheckService(),
            notationUnifyRuleFileStore: _notationUnifyRuleFileStore);
        // CreateDocumentServices is passed as a factory, so AddinServices builds each window's
        // services only when a window is attached.
        var addinServices = new AddinServices(Application, _appAdaptor, _catcher, webViewManagerService,
            () => new SharePointIntegrationHttpService(_elsaServerService), _mellatiaUserInfoService, CreateDocumentServices);

        // The guides and alerts are WPF windows; where WPF is missing they are left out.
        _alertService = TryCreate(nameof(AlertService), () => AlertService.GetInstance());
        _startupGuideService = TryCreate(nameof(StartupGuideService),
            () => new StartupGuideService(Application, OpenProofreadingPane));
        _teamAssistantGuideService = TryCreate(nameof(TeamAssistantGuideService),
            () => new TeamAssistantGuideService(Application, IsPersonalOrganizationSelected));
        return addinServices;
    }

    /// <summary>
    /// A failure to build is logged with its message only, and null means the feature is absent.
    /// That is why callers reach these fields with ?.
    /// </summary>
    private T? TryCreate<T>(string name, Func<T> create) where T : class
    {
        try
        {
            return create();
        }
        catch (Exception ex)
        {
            Logger.LogWarning("{Name} is not available: {Reason}", name, ex.Message);
            return null;
        }
    }

    private void SubscribeWordEvents()
    {
        // This is a hard cast, so here an Application without the events interface throws, whereas
        // the unsubscribe path checks with `is` first.
        var events = (ApplicationEvents4_Event)Application;
        events.DocumentOpen += OnDocumentOpen;
        events.DocumentChange += OnDocumentChange;
        events.DocumentBeforeClose += OnDocumentBeforeClose;
    }

    private void UnsubscribeWordEvents()
    {
        if (Application is not ApplicationEvents4_Event events)
            return;
        events.DocumentOpen -= OnDocumentOpen;
        events.DocumentChange -= OnDocumentChange;
        events.DocumentBeforeClose -= OnDocumentBeforeClose;
        // Each on its own: a guide's WPF window type that fails to load must not keep the rest open.
        _catcher.Run(nameof(StartupGuideService), () => _startupGuideService?.Dispose());
        _catcher.Run(nameof(TeamAssistantGuideService), () => _teamAssistantGuideService?.Dispose());
        _catcher.Run(nameof(AlertService), () => _alertService?.CloseAll());
        _catcher.Run(nameof(ActiveWindowObserver), () => _activeWindowObserver?.Dispose());
        _catcher.Run(nameof(DocumentChangeUserEventSource), () => _userEventSource?.Dispose());
        _catcher.Run(nameof(MouseDetector), () => _mouseDetector?.Dispose());
    }

    private void OnDocumentOpen(Document document)
    {
        _catcher.Run(nameof(OnDocumentOpen), () =>
        {
            if (!AddinActive)
                return;
            // A document can have several windows, and each one gets its own services.
            foreach (Window window in document.Windows)
                _addinServices?.AttachWindow(window);
        });
    }

    /// <summary>
    /// A document was created, opened, activated or closed: the active window gets its services
    /// and, the first time, the start-up guide.
    /// </summary>
    private void OnDocumentChange()
    {
        _catcher.Run(nameof(OnDocumentChange), () =>
        {
            if (!AddinActive)
                return;
            // When the last document closes there may be no active window, and then nothing is
            // attached.
            var window = _appAdaptor.TryGetActiveWindow();
            if (window == null)
                return;
            _addinServices?.AttachWindow(window);
            _startupGuideService?.OnWindowActivated(window);
        });
    }

    /// <summary>
    /// Cancel is never set, so the add-in never stops a close. AddinActive is not checked, so
    /// windows are detached even while the add-in is inactive.
    /// </summary>
    private void OnDocumentBeforeClose(Document document, ref bool cancel)
    {
        var closing = document;
        _catcher.Run(nameof(OnDocumentBeforeClose), () =>
        {
            foreach (Window window in closing.Windows)
            {
                var hwnd = window.TryGetHwnd();
                if (hwnd is null)
                    continue;
                // Services are keyed by the window's own handle, but the guides and alerts are
                // keyed by its top-level root.
                _addinServices?.DetachWindow(hwnd.Value);
                var root = GetRootHwnd(hwnd.Value);
                _alertService?.OnWindowDestroyed(root);
                _startupGuideService?.OnWindowDestroyed(root);
                _teamAssistantGuideService?.OnWindowDestroyed(root);
            }
        });
    }

    /// <summary>
    /// This falls back to the handle itself when GetAncestor returns zero or user32 can't be
    /// loaded. Any other exception goes up to the caller's catcher.
    /// </summary>
    private static int GetRootHwnd(int hwnd)
    {
        try
        {
            var root = Win32.GetAncestor(new IntPtr(hwnd), GaRoot);
            return root == IntPtr.Zero ? hwnd : root.ToInt32();
        }
        catch (DllNotFoundException)
        {
            return hwnd;
        }
    }

    /// <summary>
    /// The start-up guide's click: the proofreading pane of that window, then the team guide.
    /// </summary>
    private void OpenProofreadingPane(Window window)
    {
        var renderer = _addinServices?.GetRenderer(window);
        // Without a renderer, the team guide is not shown either. The team guide only ever follows
        // an opened pane.
        if (renderer == null)
            return;
        _addinServices!.WebViewManagerService.OpenCheckTaskPane(window, renderer.LintPlugin, renderer.DocumentOperationService,
            renderer.NumberingPlugin, renderer.YoujiyougoPluginIfEnabled, renderer.NotationUnifyPluginIfEnabled,
            renderer.LawNamePluginIfEnabled);
        _teamAssistantGuideService?.ShowOnFeatureLaunch(window);
    }

    private bool IsPersonalOrganizationSelected() =>
        string.Equals(_mellatiaUserInfoService?.CurrentSelectedOrganization?.Type, PersonalOrganizationType,
            StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The plugins that need the add-in's services: statute references (Hlink) when licensed, and
    /// the team comments anchored in the document.
    /// </summary>
    private IEnumerable<IPlugin> CreateAddinPlugins(Window window, MellatiaRenderer renderer)
    {
        // One text block renderer is shared by both plugins of this window.
        var textBlocks = new PopoverTextBlockRendererService();
        // This is an iterator, so the feature check and the plugin constructors run only when the
        // renderer enumerates the result, not when it is called.
        if (GetEnabledFeatures().Contains(Feature.Hlink))
        {
            yield return new HlinkPlugin(new HlinkHttpService(_elsaServerService), renderer.DocumentDataService, window.Document,
                renderer.PopoverManager, textBlocks, _addinServices!.WebViewManagerService, renderer.DocumentOperationService, window,
                _addinDispatcherService, _authenticationService.GetTokenProvider(), _licenseKeyAuthenticationService.GetLicenseKeyProvider());
        }

        yield return new TeamCommentPlugin(window.Document, window.Hwnd, renderer.PopoverManager, textBlocks, _addinDispatcherService,
            () => _addinServices?.WebViewManagerService.OpenTeamCommentTaskPane(window), renderer.ReRender);
    }

    /// <summary>
    /// One document window's services: its document model, renderer (with the plugins), view port
    /// detector, backstage observer and floating menus. Null when the window can't have them.
    /// </summary>
    private DocumentServices? CreateDocumentServices(Window window, Subject<(int hwnd, bool visible)> backstageSubject)
    {
        // These are declared outside the try so that the catch can dispose whatever was built
        // before a failure.
        MellatiaRenderer? renderer = null;
        WindowBackstageObserver? backstageObserver = null;
        try
        {
            // This must run before the renderer is built, since the renderer is given the hook
            // objects, which may be null.
            StartUserEventSources();
            renderer = MellatiaRendererFactory.Create(window, _elsaServerService, OverlayVisibilityService,
                GetEnabledFeatures(), _addinDispatcherService, r => CreateAddinPlugins(window, r), _userEventSource, _mouseDetector,
                _notationUnifyRuleFileStore);
            backstageObserver = TryCreate(nameof(WindowBackstageObserver), () => new WindowBackstageObserver(backstageSubject, window.Hwnd));
            VerticalMenuWindow? verticalMenuWindow = null;
            HorizontalMenuWindow? horizontalMenuWindow = null;
            // A failure in the menus is logged and leaves both menus null, and the window keeps
            // its renderer and other services.
            try
            {
                (verticalMenuWindow, horizontalMenuWindow) = CreateMenuWindows(window, renderer, backstageObserver);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "The floating menus of window {Hwnd} are not available", window.Hwnd);
            }

            var services = new DocumentServices(renderer, renderer.ViewPortDetectorService, renderer.DocumentDataService,
                window.Document, null, null, verticalMenuWindow, horizontalMenuWindow, backstageObserver);
            // The chunk service needs the finished renderer, so it is set after construction.
            services.DocumentChunkService = StartDocumentChunkService(window, renderer);
            // The first render is not awaited, so the services are returned before it ends. Its
            // errors go to the catcher.
            _ = _catcher.RunAsync(nameof(MellatiaRenderer.ReRenderTextAreaAsync),
                () => renderer.ReRenderTextAreaAsync(CancellationToken.None));
            return services;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "The document services of a window could not be built");
            // Each is disposed on its own, observer first and then renderer, so a failure in one
            // still lets the other close. Null means the window gets no services.
            _catcher.Run(nameof(WindowBackstageObserver), () => backstageObserver?.Dispose());
            _catcher.Run(nameof(MellatiaRenderer), () => renderer?.Dispose());
            return null;
        }
    }

    /// <summary>
    /// The window's side menu and quick bar (WPF), shown while the window is in the foreground.
    /// </summary>
    private (VerticalMenuWindow, HorizontalMenuWindow) CreateMenuWindows(Window window, MellatiaRenderer renderer,
        WindowBackstageObserver backstageObserver)
    {
        var wordWindowHandle = new IntPtr(window.Hwnd);
        var editorHandle = window.GetEditorHandle();
        // A single observer is shared by the menus of all windows.
        _activeWindowObserver ??= new ActiveWindowObserver();
        // The window argument is ignored, so the side menu always acts on the active window's
        // renderer, not necessarily this window's.
        var targetResolver = new VerticalMenuTargetResolver(() => _appAdaptor.TryGetActiveWindow(),
            _ => _addinServices?.ActiveWindowRenderer);
        var verticalMenuWindow = new VerticalMenuWindow(
            _addinDispatcherService,
            _catcher,
            editorHandle,
            wordWindowHandle,
            backstageObserver,
            _mellatiaUserInfoService,
            FeatureConfiguration.MellatiaAuthentication,
            FeatureConfiguration.MellatiaAuthentication,
            _activeWindowObserver,
            new VerticalMenuLiveWebViewManagerService(_addinServices!.WebViewManagerService, targetResolver),
            targetResolver,
            Logout,
            window,
            renderer.LintPlugin,
            (DocumentOperationService)renderer.DocumentOperationService,
            renderer.NumberingPlugin,
            renderer.CommentPlugin,
            renderer.HlinkPlugin,
            new RgoService(_elsaServerService),
            GetEnabledFeatures(),
            _licenseKeyAuthenticationService,
            ShowLicenseKeyManagementForm,
            renderer.YoujiyougoPluginIfEnabled,
            renderer.NotationUnifyPluginIfEnabled,
            renderer.LawNamePluginIfEnabled);
        var horizontalMenuWindow = new HorizontalMenuWindow(
            editorHandle,
            wordWindowHandle,
            backstageObserver,
            _activeWindowObserver,
            () => _ = _catcher.RunAsync(nameof(MellatiaRenderer.ReRenderTextAreaAsync),
                () => renderer.ReRenderTextAreaAsync(CancellationToken.None)),
            OverlayVisibilityService.Toggle,
            () => _addinServices.WebViewManagerService.OpenMellatiaSaveTaskPane(window.Hwnd),
            () => ShowSaveMenu(window));
        return (verticalMenuWindow, horizontalMenuWindow);
    }

    /// <summary>
    /// The quick bar's save menu, at the pointer: save as (the Mellatia save pane) or open in
    /// Mellatia; a document saved there before shows its organisation and project.
    /// </summary>
    private void ShowSaveMenu(Window window)
    {
        var savedContext = MellatiaSavedContextService.GetInstance().GetMellatiaSavedContext(window.Hwnd);
        var menu = new SaveMenuDropdown(() => _addinServices?.WebViewManagerService.OpenMellatiaSaveTaskPane(window.Hwnd),
            SaveMenuDropdown.OpenDocumentInMellatia, savedContext != null, _mellatiaUserInfoService, savedContext);
        // The dispose is posted rather than done inside the menu's own Closed handler.
        menu.Closed += (_, _) => menu.BeginInvoke(new Action(menu.Dispose));
        var dpi = Win32.GetDpiForWindow(new IntPtr(window.Hwnd));
        // GetDpiForWindow returns 0 when it has no value. 96 is the 100% scaling DPI.
        menu.ApplyDpiSize(dpi > 0 ? dpi : 96);
        menu.Show(System.Windows.Forms.Cursor.Position);
    }

    /// <summary>
    /// The user's edits and mouse releases on Word's thread (hooks shared by every window's
    /// renderer); where the hooks can't be installed the renderers read a document only when asked.
    /// </summary>
    private void StartUserEventSources()
    {
        // This runs once for the add-in's lifetime. The mouse detector is built first because the
        // edit source is given it, even if it is null.
        if (_userEventSourcesStarted)
            return;
        _userEventSourcesStarted = true;
        _mouseDetector = TryCreate(nameof(MouseDetector), () => new MouseDetector());
        _userEventSource = TryCreate(nameof(DocumentChangeUserEventSource), () => new DocumentChangeUserEventSource(_mouseDetector));
    }
}
