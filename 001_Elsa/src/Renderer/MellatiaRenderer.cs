using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Forms.OverlayForm;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Plugins;
using Elsa.Plugins.CommentPlugin;
using Elsa.Plugins.LawNamePlugin;
using Elsa.Plugins.LintPlugin;
using Elsa.Plugins.NotationUnifyPlugin;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Plugins.YoujiyougoPlugin;
using Elsa.Popover;
using Elsa.Services;
using Elsa.Services.Dispatcher;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.ElsaServer;
using Elsa.Services.HTMLRenderer;
using Elsa.Services.LintService;
using Elsa.Services.NotationUnifyService;
using Elsa.Services.NumberingMatcherService;
using Elsa.Services.OOXmlService;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.VirtualDocumentService;
using Elsa.Services.YoujiyougoService;
using Elsa.Windows;
using Elsa.Word;
using Microsoft.Extensions.Logging;
using R3;
using Document = Microsoft.Office.Interop.Word.Document;
using Selection = Microsoft.Office.Interop.Word.Selection;
using Window = Microsoft.Office.Interop.Word.Window;
using WordEvents = Microsoft.Office.Interop.Word.ApplicationEvents4_Event;

namespace Elsa.Renderer;

/// <summary>
/// Everything the add-in does over one document window: the document's virtual paragraphs and
/// operations, the plugins that check it, and the overlay that draws their decorations over the
/// window and opens their popovers. The document is read again after each user edit (and on
/// ReRenderTextAreaAsync); the plugins then update (PluginRenderParamSubjectService), and the
/// decorations of the part of the document in view are drawn on the overlay form, while the
/// overlay is switched on. Word is read on the thread that creates the renderer (Word's).
/// </summary>
public sealed partial class MellatiaRenderer : IDisposable, IReRenderable
{
    /// <summary>
    /// A selection change this soon after a mouse button went up counts as made with the mouse.
    /// </summary>
    private static readonly TimeSpan MouseSelectionWindow = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// User edits closer together than this are read in one go.
    /// </summary>
    private static readonly TimeSpan EditDebounce = TimeSpan.FromMilliseconds(300);

    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(MellatiaRenderer));
    private readonly SynchronizationContext? _wordContext;
    private readonly IAddinDispatcherService? _dispatcher;
    private readonly OverlayVisibilityService _overlayVisibilityService;
    private readonly ViewPortService _viewPortService;
    private readonly PopoverTextBlockRendererService _popoverTextBlockRendererService = new();
    private readonly PluginRenderParamSubjectService _renderParamSubjectService;
    private readonly List<IPlugin> _plugins;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly WordEvents _applicationEvents;
    private readonly CancellationTokenSource _disposeTokenSource = new();
    private LazyRenderParamEvaluator _evaluator = LazyRenderParamEvaluator.Empty;
    private List<DecorationRange> _decorations = [];
    private OverlayForm? _overlayForm;
    private readonly bool _hasMouseDetector;
    private DateTime _lastMouseUp = DateTime.MinValue;
    private int _renderPending;
    private bool _disposed;

    /// <param name="window">The document window the renderer draws over.</param>
    /// <param name="elsaServerService">The local Elsa server the checks call.</param>
    /// <param name="overlayVisibilityService">The add-in's overlay switch.</param>
    /// <param name="enabledFeatures">The licensed features; the youjiyougo, notation unify and law name checks run only when theirs is in it.</param>
    /// <param name="dispatcher">Word's thread, where the renderer draws and the plugins change Word; null uses the synchronization context of the thread that makes the renderer.</param>
    /// <param name="additionalPlugins">Makes the plugins the add-in adds (Hlink, team comments) over this renderer's document model; drawn like the others and disposed with the renderer.</param>
    /// <param name="userEventSource">User edits; each (debounced) reads the document again. Null reads it only on ReRenderTextAreaAsync.</param>
    /// <param name="mouseDetector">Mouse releases, which tell selections made with the mouse; null takes every selection change as one.</param>
    /// <param name="notationUnifyRuleFileStore">The add-in's notation-unify rule files, whose active rules the notation unify check registers.</param>
    public MellatiaRenderer(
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
        _wordContext = SynchronizationContext.Current;
        _dispatcher = dispatcher;
        Window = window;
        Document = window.Document;
        _overlayVisibilityService = overlayVisibilityService;

        DocumentDataService = new VirtualDocumentService(new WordDocument(Document), new OOXmlService(new DocumentXmlLoader(Document)), new UlidFactory());
        DocumentOperationService = new DocumentOperationService(Document);
        LinterService = new NorsadexLintService(elsaServerService);
        var selectionHistoryService = new SelectionHistoryService(Document);
        SelectionHistoryService = selectionHistoryService;
        selectionHistoryService.AfterNavigation = PushCurrentSelection;
        DirectDecorationManager = new DirectDecorationManager(new WordDocument(Document), Document);
        _viewPortService = new ViewPortService();
        ViewPortDetectorService = new ViewPortDetectorService(window, _viewPortService);
        PopoverManager = new PopoverManager(window, _viewPortService);

        LintPlugin = new LintPlugin(LinterService, DocumentDataService, Document);
        NumberingPlugin = new NumberingPlugin(new NumberingMatcherService(elsaServerService), DocumentDataService, Document, dispatcher);
        CommentPlugin = new CommentPlugin(DocumentDataService);
        if (enabledFeatures.Contains(Feature.Youjiyougo))
        {
            YoujiyougoPluginIfEnabled = new YoujiyougoPlugin(new YoujiyougoService(elsaServerService), DocumentDataService, Document);
        }

        if (enabledFeatures.Contains(Feature.NotationUnify))
        {
            NotationUnifyPluginIfEnabled = new NotationUnifyPlugin(new NotationUnifyService(elsaServerService), DocumentDataService, Document, notationUnifyRuleFileStore);
        }

        if (enabledFeatures.Contains(Feature.LawName))
        {
            LawNamePluginIfEnabled = new LawNamePlugin(LinterService, DocumentDataService, Document);
        }

        _plugins = new List<IPlugin> { LintPlugin, NumberingPlugin, CommentPlugin };
        _plugins.AddRange(new IPlugin?[] { YoujiyougoPluginIfEnabled, NotationUnifyPluginIfEnabled, LawNamePluginIfEnabled }.OfType<IPlugin>());
        _plugins.AddRange(additionalPlugins?.Invoke(this) ?? []);

        _renderParamSubjectService = new PluginRenderParamSubjectService(DocumentDataService, _plugins, DirectDecorationManager);
        _subscriptions.Add(_renderParamSubjectService.LazyRenderParams.Subscribe(value =>
        {
            _evaluator = value.Value;
            RequestRender();
        }));
        _subscriptions.Add(_viewPortService.ViewPortSubject.Subscribe(_ => RequestRender()));
        _subscriptions.Add(_viewPortService.DpiFactorSubject.Subscribe(_ => RequestRender()));
        _subscriptions.Add(overlayVisibilityService.IsVisibleChanged.Subscribe(_ => RequestRender()));
        DirectDecorationManager.DecorationsChanged += OnDirectDecorationsChanged;
        if (userEventSource != null)
        {
            _subscriptions.Add(userEventSource.UserEvent.Debounce(EditDebounce).Subscribe(_ => OnWordThread(() => ReRenderTextAreaAsync(_disposeTokenSource.Token))));
        }

        _hasMouseDetector = mouseDetector != null;
        if (mouseDetector != null)
        {
            _subscriptions.Add(mouseDetector.MouseUpped.Merge(mouseDetector.DragEnded).Subscribe(_ => _lastMouseUp = DateTime.UtcNow));
        }

        _applicationEvents = (WordEvents)Document.Application;
        _applicationEvents.WindowSelectionChange += OnWindowSelectionChange;
    }

    public Window Window { get; }

    public Document Document { get; }

    public VirtualDocumentService DocumentDataService { get; }

    public IDocumentOperationService DocumentOperationService { get; }

    public INorsadexLintService LinterService { get; }

    public ISelectionHistoryService SelectionHistoryService { get; }

    public DirectDecorationManager DirectDecorationManager { get; }

    public ViewPortDetectorService ViewPortDetectorService { get; }

    public PopoverManager PopoverManager { get; }

    public LintPlugin LintPlugin { get; }

    public NumberingPlugin NumberingPlugin { get; }

    public CommentPlugin CommentPlugin { get; }

    public YoujiyougoPlugin? YoujiyougoPluginIfEnabled { get; }

    public NotationUnifyPlugin? NotationUnifyPluginIfEnabled { get; }

    public LawNamePlugin? LawNamePluginIfEnabled { get; }

    /// <summary>
    /// Every plugin of the renderer, in drawing order.
    /// </summary>
    public IReadOnlyList<IPlugin> Plugins => _plugins;

    /// <summary>
    /// The decorations drawn last (those in view).
    /// </summary>
    public IReadOnlyList<DecorationRange> Decorations => _decorations;

    /// <summary>
    /// Reads the document again; when its paragraphs changed, the plugins update and the overlay is
    /// drawn anew. Completes when the paragraphs are read, before the plugins finish.
    /// </summary>
    public async Task ReRenderTextAreaAsync(CancellationToken cancellationToken)
    {
        if (_disposed)
        {
            return;
        }

        await DocumentDataService.UpdateChangedVirtualParagraphs(cancellationToken);
        RequestRender();
    }

    public void ReRender() => RequestRender();

    /// <summary>
    /// Selects the selection before the current one in the history. False when there is none or
    /// Word could not select it.
    /// </summary>
    public bool GoBackToPreviousSelection() => SelectionHistoryService.GoBack();

    public bool GoForwardToNextSelection() => SelectionHistoryService.GoForward();

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        MellatiaRendererFactory.Unregister(this);
        _disposeTokenSource.Cancel();
        _applicationEvents.WindowSelectionChange -= OnWindowSelectionChange;
        DirectDecorationManager.DecorationsChanged -= OnDirectDecorationsChanged;
        _subscriptions.Dispose();
        foreach (var plugin in _plugins)
        {
            plugin.Dispose();
        }

        PopoverManager.Dispose();
        ViewPortDetectorService.Dispose();
        _viewPortService.Dispose();
        _overlayForm?.ClearForDispose();
        _overlayForm?.Dispose();
        LinterService.Dispose();
        (SelectionHistoryService as IDisposable)?.Dispose();
        _disposeTokenSource.Dispose();
    }

    private void OnDirectDecorationsChanged(object? sender, EventArgs e) => RequestRender();

    /// <summary>
    /// Hands each change of this window's selection to the history (when made with the mouse), to
    /// the plugins, and opens the popover of the decoration a mouse-placed caret rests in.
    /// </summary>
    private void OnWindowSelectionChange(Selection selection)
    {
        try
        {
            if (_disposed || !ReferenceEquals(selection.Document, Document))
            {
                return;
            }

            var snapshot = new SelectionSnapshot(selection.Start, selection.End);
            var mouseMove = !_hasMouseDetector || DateTime.UtcNow - _lastMouseUp < MouseSelectionWindow;
            if (mouseMove)
            {
                SelectionHistoryService.PushSelection(snapshot);
            }

            foreach (var plugin in _plugins)
            {
                plugin.OnSelectionChanged(snapshot, mouseMove);
            }

            OpenAutoPopover(snapshot, mouseMove);
        }
        catch (COMException e)
        {
            _logger.LogDebug(e, "The selection change could not be read");
        }
    }

    private void OpenAutoPopover(SelectionSnapshot selection, bool mouseMove)
    {
        var decoration = mouseMove && selection.IsCollapsed
            ? _decorations.FirstOrDefault(d => d.AutoPopover && d.PopoverParams != null && d.Range.Start <= selection.Start && selection.Start < d.Range.End)
            : null;
        if (decoration == null)
        {
            PopoverManager.CloseAutoPopover();
            return;
        }

        PopoverManager.NewPopover(decoration.PopoverParams!, _popoverTextBlockRendererService, new AutoPopoverEventArg(decoration.Range));
    }

    private void PushCurrentSelection()
    {
        var selection = Window.Selection;
        SelectionHistoryService.PushSelection(new SelectionSnapshot(selection.Start, selection.End));
    }

    /// <summary>
    /// Draws once on Word's thread for any number of requests made before it runs.
    /// </summary>
    private void RequestRender()
    {
        if (_disposed || Interlocked.Exchange(ref _renderPending, 1) == 1)
        {
            return;
        }

        OnWordThread(() =>
        {
            Interlocked.Exchange(ref _renderPending, 0);
            return Render();
        });
    }

    private void OnWordThread(Func<Task> action)
    {
        async void Run()
        {
            try
            {
                await action();
            }
            catch (OperationCanceledException) when (_disposed)
            {
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "The overlay could not be drawn");
            }
        }

        if (_dispatcher != null)
        {
            _ = _dispatcher.Dispatcher.PostAsync(Run);
        }
        else if (_wordContext == null || SynchronizationContext.Current == _wordContext)
        {
            Run();
        }
        else
        {
            _wordContext.Post(_ => Run(), null);
        }
    }

    /// <summary>
    /// Collects the decorations of the part of the document in view and draws them on the
    /// overlay, which lies over the editing pane; with the overlay switched off, or nothing in
    /// view yet, the overlay is hidden.
    /// </summary>
    private async Task Render()
    {
        if (_disposed)
        {
            return;
        }

        var viewPort = _viewPortService.ViewPortSubject.Value;
        if (viewPort == null)
        {
            _decorations = _evaluator.Invoke(new OffsetRange(0, Document.Content.End), _disposeTokenSource.Token);
            return;
        }

        _decorations = _evaluator.Invoke(viewPort.VisibleRange, _disposeTokenSource.Token);
        var overlay = _overlayForm;
        if (overlay == null)
        {
            overlay = _overlayForm = new OverlayForm(_viewPortService);
            overlay.Show(Window.Hwnd);
        }

        if (!_overlayVisibilityService.IsVisible)
        {
            await overlay.Apply(new OverlayFormViewModel { IsShown = false });
            return;
        }

        var viewModel = new OverlayFormViewModel { IsShown = true };
        viewModel.UpdateRect((viewPort.Bounds.Location, viewPort.Bounds.Size));
        foreach (var decoration in _decorations)
        {
            Window.GetPoint(out var left, out var top, out var width, out var height, decoration.Range);
            var bounds = new Rectangle(left - viewPort.Bounds.Left, top - viewPort.Bounds.Top, width, height);
            foreach (var renderParam in decoration.RenderParams)
            {
                viewModel.Drawables.AddRange(OverlayDrawables.Create(renderParam, bounds, viewPort.Bounds.Size, _viewPortService.DpiFactorSubject.Value));
            }
        }

        await overlay.Apply(viewModel);
    }
}
