using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Extensions;
using Elsa.Forms.TeamCommentForm;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Mellatia;
using Elsa.Models;
using Elsa.Renderer;
using Elsa.Services.AppAdaptor;
using Elsa.Services.SharePointIntegrationService;
using Elsa.Services.SimilarArticleContextService;
using Elsa.Services.TeamComments;
using Elsa.Services.WebViewManager;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using R3;
using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Services.AddinServices;

/// <summary>
/// The instance part: the services the ribbon and the forms reach through
/// ThisAddIn.GetAddinServices(), and the per-window <see cref="DocumentServices"/> (one renderer per
/// document window), which ThisAddIn attaches only while the add-in is active.
/// </summary>
public partial class AddinServices : IDisposable
{
    /// <summary>
    /// The block highlight of the passage whose similar articles are shown: translucent amber.
    /// </summary>
    private static readonly Color SimilarArticleHighlightColor = Color.FromArgb(0x3F, 0xFF, 0xC1, 0x07);

    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(AddinServices));
    private readonly Application _application;
    private readonly IAppAdaptor _appAdaptor;
    private readonly ExceptionCatcher _catcher;
    private readonly IMellatiaUserInfoService _mellatiaUserInfoService;
    private readonly Func<Window, Subject<(int hwnd, bool visible)>, DocumentServices?> _createDocumentServices;
    private readonly Dictionary<int, DocumentServices> _documentServices = new();
    private readonly HashSet<int> _uiSuppressedHwnds = new();
    private readonly Lazy<ISharePointIntegrationService> _sharePointIntegrationService;
    private readonly Subject<(int hwnd, bool visible)> _backstageSubject = new();
    private readonly ISimilarArticleContextService _similarArticleContextService =
        new SimilarArticleContextService.SimilarArticleContextService();
    private bool _similarArticleActionRunning;
    private bool _disposed;

    /// <param name="createDocumentServices">Builds one window's services (its renderer, menus and
    /// backstage observer fed by the given subject); null when the window can't have them.</param>
    public AddinServices(
        Application application,
        IAppAdaptor appAdaptor,
        ExceptionCatcher catcher,
        IWebViewManagerService webViewManagerService,
        Func<ISharePointIntegrationService> createSharePointIntegrationService,
        IMellatiaUserInfoService mellatiaUserInfoService,
        Func<Window, Subject<(int hwnd, bool visible)>, DocumentServices?> createDocumentServices)
    {
        _application = application;
        _appAdaptor = appAdaptor;
        _catcher = catcher;
        WebViewManagerService = webViewManagerService;
        _sharePointIntegrationService = new Lazy<ISharePointIntegrationService>(createSharePointIntegrationService);
        _mellatiaUserInfoService = mellatiaUserInfoService;
        _createDocumentServices = createDocumentServices;
    }

    public IWebViewManagerService WebViewManagerService { get; }

    /// <summary>
    /// Made on first use (its token storage is per user).
    /// </summary>
    public ISharePointIntegrationService SharePointIntegrationService => _sharePointIntegrationService.Value;

    /// <summary>
    /// The renderer of Word's active window; null when it has none (add-in inactive, no document).
    /// </summary>
    public MellatiaRenderer? ActiveWindowRenderer => GetDocumentServices(_appAdaptor.TryGetActiveWindow())?.Renderer;

    /// <summary>
    /// The similar-article entry is disabled while its action runs.
    /// </summary>
    public bool GetSimilarArticleContextMenuEnabled() => !_similarArticleActionRunning;

    /// <summary>
    /// Highlights the passage of the selection in the active window (the document chunks it falls in)
    /// and opens the similar-article pane for its text; the pane clears the highlight when it hides.
    /// </summary>
    public void OnSimilarArticleContextMenuAction()
    {
        if (_similarArticleActionRunning)
            return;
        _similarArticleActionRunning = true;
        try
        {
            var window = _appAdaptor.TryGetActiveWindow();
            var services = GetDocumentServices(window);
            var renderer = services?.Renderer;
            // The passage: the chunks of the window's document (its chunk service's) the selection falls in.
            var context = services == null ? null : _similarArticleContextService.TryBuildContext(window!.Selection, services,
                services.DocumentChunkService?.GetChunks(window.Hwnd) ?? new List<DocumentChunk>());
            if (window == null || renderer == null || context == null)
            {
                _logger.LogWarning("Similar articles: the selection falls in no chunk of a document window");
                return;
            }

            renderer.DirectDecorationManager.ClearDecorations();
            renderer.DirectDecorationManager.AddBlockHighlightDecoration(new OffsetRange(context.Start, context.End),
                SimilarArticleHighlightColor);
            WebViewManagerService.OpenSimilarArticleTaskPane(window, renderer.DocumentOperationService, context.Text);
        }
        finally
        {
            _similarArticleActionRunning = false;
        }
    }

    /// <summary>
    /// Asks for a team comment on the selected text and stores it in the document, encrypted with
    /// the selected organisation's team key and anchored by a bookmark.
    /// </summary>
    public void OnTeamCommentContextMenuAction()
    {
        var window = _appAdaptor.TryGetActiveWindow();
        var range = window?.Selection?.Range;
        var anchorText = range?.Text;
        if (window == null || range == null || string.IsNullOrWhiteSpace(anchorText))
        {
            _logger.LogWarning("Team comment: nothing is selected");
            return;
        }

        var audienceId = _mellatiaUserInfoService.CurrentSelectedOrganization?.Id;
        if (string.IsNullOrEmpty(audienceId))
        {
            _logger.LogWarning("Team comment: no team organisation is selected");
            return;
        }

        if (!TeamCommentInputForm.TryPrompt(new WordWindowHandle(new IntPtr(window.Hwnd)), anchorText!, string.Empty, out var text))
            return;

        var author = _mellatiaUserInfoService.CurrentUser.Value?.Name ?? Environment.UserName;
        _ = _catcher.RunAsync(nameof(OnTeamCommentContextMenuAction), async () =>
        {
            await AddTeamCommentAsync(window.Document, range, audienceId!, author, anchorText!, text);
            TeamCommentChangeNotifier.Notify(window.Hwnd);
        });
    }

    /// <summary>
    /// Clears the similar-article highlight of the window (the renderer's direct decorations).
    /// </summary>
    public void ClearSimilarArticleHighlightForWindow(int hwnd)
    {
        DocumentServices? services;
        lock (_documentServices)
            _documentServices.TryGetValue(hwnd, out services);
        services?.Renderer.DirectDecorationManager.ClearDecorations();
    }

    /// <summary>
    /// The window with this handle gets none of the add-in's menus and decorations (a document the
    /// add-in opens itself, such as a diff result).
    /// </summary>
    public void MarkUiSuppressedHwnd(int hwnd)
    {
        lock (_uiSuppressedHwnds)
            _uiSuppressedHwnds.Add(hwnd);
    }

    /// <summary>
    /// Gives every open document window its services.
    /// </summary>
    internal void AttachOpenWindows()
    {
        foreach (Window window in _application.Windows)
            AttachWindow(window);
    }

    /// <summary>
    /// Gives the window its services unless it has them or is suppressed.
    /// </summary>
    internal void AttachWindow(Window? window)
    {
        var hwnd = window?.TryGetHwnd();
        if (window == null || hwnd is null or 0 || _disposed)
            return;
        lock (_uiSuppressedHwnds)
        {
            if (_uiSuppressedHwnds.Contains(hwnd.Value))
                return;
        }

        lock (_documentServices)
        {
            if (_documentServices.ContainsKey(hwnd.Value))
                return;
        }

        var services = _createDocumentServices(window, _backstageSubject);
        if (services == null)
            return;
        lock (_documentServices)
            _documentServices[hwnd.Value] = services;
        _logger.LogInformation("Document services attached to window {Hwnd}", hwnd.Value);
    }

    /// <summary>
    /// Disposes the services of the window with this handle (it closes or is reloaded).
    /// </summary>
    internal void DetachWindow(int hwnd)
    {
        DocumentServices? services;
        lock (_documentServices)
        {
            if (!_documentServices.TryGetValue(hwnd, out services))
                return;
            _documentServices.Remove(hwnd);
        }

        _catcher.Run(nameof(DetachWindow), services.Dispose);
        WebViewManagerService.CloseTaskPanesForWindow(hwnd);
        WebViewManagerService.CloseFormsForWindow(hwnd);
        _logger.LogInformation("Document services detached from window {Hwnd}", hwnd);
    }

    internal void DetachAllWindows()
    {
        int[] hwnds;
        lock (_documentServices)
            hwnds = _documentServices.Keys.ToArray();
        foreach (var hwnd in hwnds)
            DetachWindow(hwnd);
    }

    /// <summary>
    /// Builds the window's services anew.
    /// </summary>
    internal void ReloadWindow(Window window)
    {
        var hwnd = window.TryGetHwnd();
        if (hwnd is null or 0)
            return;
        DetachWindow(hwnd.Value);
        AttachWindow(window);
    }

    /// <summary>
    /// Word's backstage (the File view) of the window with this handle opened or closed.
    /// </summary>
    internal void OnBackstageChanged(int hwnd, bool visible) => _backstageSubject.OnNext((hwnd, visible));

    public void Dispose()
    {
        if (_disposed)
            return;
        DetachAllWindows();
        _disposed = true;
        _catcher.Run(nameof(IWebViewManagerService.CloseAllForShutdown), WebViewManagerService.CloseAllForShutdown);
        if (_sharePointIntegrationService.IsValueCreated)
            _catcher.Run(nameof(SharePointIntegrationService), () => (_sharePointIntegrationService.Value as IDisposable)?.Dispose());
        _backstageSubject.Dispose();
    }

    /// <summary>
    /// The renderer of the window; null when it has no services.
    /// </summary>
    internal MellatiaRenderer? GetRenderer(Window window) => GetDocumentServices(window)?.Renderer;

    private DocumentServices? GetDocumentServices(Window? window)
    {
        var hwnd = window?.TryGetHwnd();
        if (hwnd is null)
            return null;
        lock (_documentServices)
            return _documentServices.TryGetValue(hwnd.Value, out var services) ? services : null;
    }

    /// <summary>
    /// Stores the comment as TeamCommentService reads it back: the body is encrypted with a new
    /// content key, the content key with the audience's active team key.
    /// </summary>
    private static async Task AddTeamCommentAsync(Document document, Microsoft.Office.Interop.Word.Range range,
        string audienceId, string author, string anchorText, string text)
    {
        var bookmarkName = TeamCommentAnchorService.NewBookmarkName();
        if (!TeamCommentAnchorService.TryAddBookmark(document, range, bookmarkName))
            throw new InvalidOperationException("The team comment's anchor could not be added");

        var teamKey = await new MockTeamCommentKeyProvider().GetActiveKeyAsync(audienceId, CancellationToken.None);
        var contentKey = TeamCommentCrypto.GenerateContentKey();
        var body = new TeamCommentBody { AuthorName = author, Text = text, AnchorText = anchorText };
        var now = DateTime.UtcNow.ToString("o");
        var repository = new TeamCommentDocumentRepository(document);
        var payload = repository.Load();
        payload.Envelopes.Add(new TeamCommentEnvelope
        {
            Id = Guid.NewGuid().ToString("N"),
            AudienceId = audienceId,
            KeyId = teamKey.KeyId,
            WrappedContentKey = TeamCommentCrypto.Encrypt(teamKey.Key, contentKey,
                TeamCommentCrypto.BuildWrapHeader(audienceId, teamKey.KeyId)),
            Body = TeamCommentCrypto.Encrypt(contentKey, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)),
                TeamCommentCrypto.BuildBodyHeader(audienceId, teamKey.KeyId)),
            BookmarkName = bookmarkName,
            CreatedAtUtc = now,
            UpdatedAtUtc = now
        });
        repository.Save(payload);
    }
}
