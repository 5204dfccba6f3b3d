using Elsa.Authentication.Cognito;
using Elsa.Authentication.Storage;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.BetaFeatureForm;
using Elsa.Forms.BoxForm;
using Elsa.Forms.CheckForm;
using Elsa.Forms.CommentForm;
using Elsa.Forms.D1LawForm;
using Elsa.Forms.DiffForm;
using Elsa.Forms.DocumentSearchForm;
using Elsa.Forms.EldaForm;
using Elsa.Forms.HlinkForm;
using Elsa.Forms.Mellatia;
using Elsa.Forms.MellatiaSaveForm;
using Elsa.Forms.Messages;
using Elsa.Forms.Notebook;
using Elsa.Forms.NumberingSequenceCheckForm;
using Elsa.Forms.OutlineForm;
using Elsa.Forms.PassiveVoiceForm;
using Elsa.Forms.PasswordListForm;
using Elsa.Forms.RevisionAuthorChange;
using Elsa.Forms.SettingForm;
using Elsa.Forms.SharePointForm;
using Elsa.Forms.SimilaritySearchForm;
using Elsa.Forms.StyleProofreadingForm;
using Elsa.Forms.TeamCommentForm;
using Elsa.Forms.ZenlalioMacroForm;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Mellatia;
using Elsa.Plugins;
using Elsa.Plugins.CommentPlugin;
using Elsa.Plugins.Hlink;
using Elsa.Plugins.LawNamePlugin;
using Elsa.Plugins.LintPlugin;
using Elsa.Plugins.NotationUnifyPlugin;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Plugins.YoujiyougoPlugin;
using Elsa.Services.BoxIntegrationService;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.ElsaServer;
using Elsa.Services.LintService;
using Elsa.Services.MellatiaSavedContextService;
using Elsa.Services.NotationUnifyService;
using Elsa.Services.NumberingSequenceCheckService;
using Elsa.Services.OOXmlParsedDocumentProvider;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.SharePointIntegrationService;
using Elsa.Services.StyleProofreading;
using Elsa.Services.ZenlalioMacroService;
using Elsa.Settings.Interfaces;
using Elsa.Settings.Services;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Document = Microsoft.Office.Interop.Word.Document;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Services.WebViewManager;

/// <summary>
/// Opens the add-in's task panes and web-view forms and keeps them per Word window, by the
/// window's handle. A task pane goes into the add-in's custom task panes for its window, set up
/// with the pane's TaskPaneSettings; a form is shown owned by the window. Opening one that the
/// window has already shows it again; closing removes and disposes it.
/// </summary>
public sealed class WebViewManagerService : IWebViewManagerService
{
    /// <summary>
    /// Prefixed keys are followed by a route name or a type name, and the close methods match on
    /// the prefix. The other keys are used whole.
    /// </summary>
    private const string CheckKeyPrefix = "Check:";
    private const string OutlineKeyPrefix = "Outline:";
    private const string CommentKey = "Comment";
    private const string HlinkKey = "Hlink";
    private const string DocumentSearchKey = "DocumentSearch";
    private const string SimilaritySearchKey = "SimilaritySearch";
    private const string ZenlalioFormKeyPrefix = "Zenlalio:";
    /// <summary>
    /// The value used wherever the monitor's DPI cannot be read.
    /// </summary>
    private const int DefaultDpi = 96;

    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(WebViewManagerService));
    private readonly CustomTaskPaneCollection _customTaskPanes;
    private readonly UserId.UserId _userId;
    private readonly ExceptionCatcher _exceptionCatcher;
    private readonly IMessageDispatcher _messageDispatcher;
    private readonly ISettings _appSettings;
    private readonly DpapiPasswordStore _passwordStore;
    private readonly IZenlalioMacroService _zenlalioMacroService;
    private readonly ITokenProvider? _tokenProvider;
    private readonly IMellatiaUserInfoService? _mellatiaUserInfoService;
    private readonly IMellatiaSavedContextService? _mellatiaSavedContextService;
    private readonly IBoxIntegrationService? _boxIntegrationService;
    private readonly IOOXmlParsedDocumentProvider? _ooxmlParsedDocumentProvider;
    private readonly IStyleProofreadingService? _styleProofreadingService;
    private readonly INumberingSequenceCheckService? _numberingSequenceCheckService;
    private readonly INotationUnifyRuleFileStore? _notationUnifyRuleFileStore;

    /// <summary>
    /// What each Word window (by handle) has open.
    /// </summary>
    private readonly Dictionary<int, WindowEntry> _windows = new();

    /// <summary>
    /// Not readonly, because UpdateFormSettings replaces it.
    /// </summary>
    private FormSettings _formSettings;

    /// <param name="customTaskPanes">The add-in's custom task panes (ThisAddIn.CustomTaskPanes).</param>
    /// <param name="userId">Told to every page at start.</param>
    /// <param name="formSettings">Told to every page at start, until <see
    /// cref="UpdateFormSettings"/>.</param>
    /// <param name="exceptionCatcher">Given to every pane and form.</param>
    /// <param name="messageDispatcher">The dispatcher the panes and forms share.</param>
    /// <param name="appSettings">The user's settings (document search, settings form);
    /// SettingsService.Instance when null.</param>
    /// <param name="passwordStore">The saved-password list's store; a new DpapiPasswordStore when
    /// null.</param>
    /// <param name="zenlalioMacroService">The macros; a new ZenlalioMacroService when null.</param>
    /// <param name="tokenProvider">Sign-in tokens for the Mellatia panes and save form; without it they
    /// do not open.</param>
    /// <param name="mellatiaUserInfoService">The selected organization for the Mellatia panes and save
    /// form; without it they do not open.</param>
    /// <param name="mellatiaSavedContextService">Each window's saved Mellatia document, for the history
    /// and similar-document panes.</param>
    /// <param name="boxIntegrationService">Box, for the Box pane; without it the pane does not open.</param>
    /// <param name="ooxmlParsedDocumentProvider">Parses the document for the style proofreading and
    /// numbering check panes; without it they do not open.</param>
    /// <param name="styleProofreadingService">The style proofreading check; without it its pane does not
    /// open.</param>
    /// <param name="numberingSequenceCheckService">The numbering sequence check; without it its pane
    /// does not open.</param>
    /// <param name="notationUnifyRuleFileStore">The rule files the notation unify check pane uploads
    /// and manages.</param>
    public WebViewManagerService(
        CustomTaskPaneCollection customTaskPanes,
        UserId.UserId userId,
        FormSettings formSettings,
        ExceptionCatcher exceptionCatcher,
        IMessageDispatcher messageDispatcher,
        ISettings? appSettings = null,
        DpapiPasswordStore? passwordStore = null,
        IZenlalioMacroService? zenlalioMacroService = null,
        ITokenProvider? tokenProvider = null,
        IMellatiaUserInfoService? mellatiaUserInfoService = null,
        IMellatiaSavedContextService? mellatiaSavedContextService = null,
        IBoxIntegrationService? boxIntegrationService = null,
        IOOXmlParsedDocumentProvider? ooxmlParsedDocumentProvider = null,
        IStyleProofreadingService? styleProofreadingService = null,
        INumberingSequenceCheckService? numberingSequenceCheckService = null,
        INotationUnifyRuleFileStore? notationUnifyRuleFileStore = null)
    {
        // Only the task pane collection is checked for null; the other required arguments are
        // stored as given.
        _customTaskPanes = customTaskPanes ?? throw new ArgumentNullException(nameof(customTaskPanes));
        _userId = userId;
        _formSettings = formSettings;
        _exceptionCatcher = exceptionCatcher;
        _messageDispatcher = messageDispatcher;
        // Each default below is used only when the caller passed null.
        _appSettings = appSettings ?? SettingsService.Instance;
        _passwordStore = passwordStore ?? new DpapiPasswordStore();
        _zenlalioMacroService = zenlalioMacroService ?? new ZenlalioMacroService.ZenlalioMacroService();
        _tokenProvider = tokenProvider;
        _mellatiaUserInfoService = mellatiaUserInfoService;
        _mellatiaSavedContextService = mellatiaSavedContextService;
        _boxIntegrationService = boxIntegrationService;
        _ooxmlParsedDocumentProvider = ooxmlParsedDocumentProvider;
        _styleProofreadingService = styleProofreadingService;
        _numberingSequenceCheckService = numberingSequenceCheckService;
        _notationUnifyRuleFileStore = notationUnifyRuleFileStore;
    }

    public void UpdateFormSettings(FormSettings formSettings)
    {
        // Only panes and forms created after this call receive the new settings. Ones already open
        // keep the settings they were given.
        _formSettings = formSettings;
    }

    #region 定義・チェック

    public void OpenDefinitionForm(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService)
        => OpenCheckTaskPane(window, RouteType.Definition, documentOperationService, lintPlugin);

    public void OpenOrthographicVariationTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => OpenCheckTaskPane(window, RouteType.OrthographicVariation, documentOperationService, lintPlugin);

    public void OpenMissedCorrectionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => OpenCheckTaskPane(window, RouteType.MissedCorrection, documentOperationService, lintPlugin);

    public void OpenUnlinkedNumberingAnchorsTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => OpenCheckTaskPane(window, RouteType.UnlinkedNumberingAnchors, documentOperationService, numberingPlugin);

    public void OpenDefinitionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => OpenCheckTaskPane(window, RouteType.Definition, documentOperationService, lintPlugin);

    public void OpenUnusedDefinitionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => OpenCheckTaskPane(window, RouteType.UnusedDefinition, documentOperationService, lintPlugin);

    public void CloseDefinitionForm(Window window)
        => CloseTaskPanes(window.Hwnd, key => key == CheckKeyPrefix + RouteType.Definition);

    public void OpenCheckForm(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService,
        NumberingPlugin numberingPlugin)
        => OpenCheckTaskPane(window, RouteType.Dashboard, documentOperationService, lintPlugin, numberingPlugin);

    public void OpenCheckTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService,
        NumberingPlugin numberingPlugin, YoujiyougoPlugin? youjiyougoPlugin = null,
        NotationUnifyPlugin? notationUnifyPlugin = null, LawNamePlugin? lawNamePlugin = null)
        => OpenCheckTaskPane(window, RouteType.Dashboard, documentOperationService, lintPlugin, numberingPlugin,
            youjiyougoPlugin, notationUnifyPlugin, lawNamePlugin);

    public void OpenYoujiyougoCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin,
        YoujiyougoPlugin youjiyougoPlugin)
        => OpenCheckTaskPane(window, RouteType.YoujiyougoCheck, documentOperationService, youjiyougoPlugin);

    public void OpenNotationUnifyCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin,
        NotationUnifyPlugin notationUnifyPlugin)
        => OpenCheckTaskPane(window, RouteType.NotationUnify, documentOperationService, notationUnifyPlugin);

    public void OpenLawNameCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin,
        LawNamePlugin lawNamePlugin)
        => OpenCheckTaskPane(window, RouteType.LawNameCheck, documentOperationService, lawNamePlugin);

    /// <summary>
    /// Every route's check pane for the window is closed, because all their keys start with the
    /// check prefix.
    /// </summary>
    public void CloseCheckForm(Window window)
        => CloseTaskPanes(window.Hwnd, key => key.StartsWith(CheckKeyPrefix, StringComparison.Ordinal));

    /// <summary>
    /// One check pane per route and window; the route's plugins check the document when its page
    /// asks.
    /// </summary>
    private void OpenCheckTaskPane(Window window, RouteType route, IDocumentOperationService documentOperationService,
        params IPlugin?[] plugins)
    {
        // The key holds the route, e.g. "Check:Definition", so each route has its own pane per
        // window. Dashboard and Definition can be open side by side, while OpenDefinitionForm and
        // OpenDefinitionTaskPane share one pane.
        ShowTaskPane(window, CheckKeyPrefix + route, hwnd => CreateFormTaskPane(hwnd, Strings.CheckTaskPaneTitle,
            () => new CheckForm(route, plugins, _userId, _formSettings, documentOperationService, _messageDispatcher,
                _exceptionCatcher, route == RouteType.NotationUnify ? _notationUnifyRuleFileStore : null)));
    }

    #endregion

    #region コメント・章名

    public void OpenCommentForm(Window window, CommentPlugin commentPlugin, IDocumentOperationService documentOperationService)
        => OpenCommentTaskPane(window, commentPlugin, documentOperationService);

    public void OpenCommentTaskPane(Window window, CommentPlugin commentPlugin, IDocumentOperationService documentOperationService)
    {
        ShowTaskPane(window, CommentKey, hwnd => CreateFormTaskPane(hwnd, Strings.CommentTaskPaneTitle,
            () => new CommentListForm(commentPlugin, _userId, _formSettings, documentOperationService,
                _messageDispatcher, _exceptionCatcher)));
    }

    public void CloseCommentForm(Window window)
        => CloseTaskPanes(window.Hwnd, key => key == CommentKey);

    /// <summary>
    /// The outline page reads the document's headings through the shared messages; the numbering
    /// plugin is not needed for it.
    /// </summary>
    public void OpenOutlineForm(Window window, NumberingPlugin numberingPlugin, IDocumentOperationService documentOperationService)
        => OpenOutlineTaskPane(window, OutlineRouteType.Outline, documentOperationService);

    public void OpenIndentTaskPane(Window window, IDocumentOperationService documentOperationService)
        => OpenOutlineTaskPane(window, OutlineRouteType.Indent, documentOperationService);

    public void OpenReferenceOutlineTaskPane(Window window, IDocumentOperationService documentOperationService)
        => OpenOutlineTaskPane(window, OutlineRouteType.ReferenceOutline, documentOperationService);

    public void CloseOutlineForm(Window window)
        => CloseTaskPanes(window.Hwnd, key => key.StartsWith(OutlineKeyPrefix, StringComparison.Ordinal));

    /// <summary>
    /// The indent route's form sets indents through an indent formatter over the window's document.
    /// </summary>
    private void OpenOutlineTaskPane(Window window, OutlineRouteType route, IDocumentOperationService documentOperationService)
    {
        ShowTaskPane(window, OutlineKeyPrefix + route, hwnd => CreateFormTaskPane(hwnd, Strings.OutlineTaskPaneTitle,
            () => new OutlineForm(route, _userId, _formSettings, documentOperationService, _messageDispatcher,
                _exceptionCatcher,
                route == OutlineRouteType.Indent ? new IndentFormatterService.IndentFormatterService(window.Document) : null)));
    }

    #endregion

    #region 岡口マクロ

    public void OpenZenlalioFormatForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioFormatForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioDateForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioDateForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioFullWidthForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioFullWidthForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioNaturalPersonForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioNaturalPersonForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioCorporateForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioCorporateForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioAgentForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioAgentForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioPropertyForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioPropertyForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioInterestForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioInterestForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioPostNumberingForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioPostNumberingForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioContractIndentForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioContractIndentForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioFinalizeForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioFinalizeForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    public void OpenZenlalioArticleNumberRepairForm(Window window)
        => ShowZenlalioForm(window,
            () => new ZenlalioArticleNumberRepairForm(_userId, _zenlalioMacroService, _formSettings, _exceptionCatcher));

    /// <summary>
    /// The menu's "openForm" names one of the macro dialogs; an unknown name opens nothing.
    /// </summary>
    public void OpenZenlalioMacroMenuTaskPane(Window window)
    {
        // The callback captures this window, so every dialog the menu opens belongs to the window
        // the menu was opened for, not to whichever window is active later.
        ShowTaskPane(window, nameof(ZenlalioMacroMenuTaskPane), hwnd => new ZenlalioMacroMenuTaskPane(_userId,
            _exceptionCatcher, _messageDispatcher, _zenlalioMacroService, _formSettings,
            name => OpenZenlalioFormByName(window, name)));
    }

    private void OpenZenlalioFormByName(Window window, string name)
    {
        // These names are the values the menu page sends. A name not listed here maps to null.
        Action<Window>? open = name switch
        {
            "format" => OpenZenlalioFormatForm,
            "date" => OpenZenlalioDateForm,
            "fullWidth" => OpenZenlalioFullWidthForm,
            "naturalPerson" => OpenZenlalioNaturalPersonForm,
            "corporate" => OpenZenlalioCorporateForm,
            "agent" => OpenZenlalioAgentForm,
            "property" => OpenZenlalioPropertyForm,
            "interest" => OpenZenlalioInterestForm,
            "postNumbering" => OpenZenlalioPostNumberingForm,
            "contractIndent" => OpenZenlalioContractIndentForm,
            "finalize" => OpenZenlalioFinalizeForm,
            ZenlalioMacroMenuForm.ArticleNumberRepairFormName => OpenZenlalioArticleNumberRepairForm,
            _ => null
        };

        if (open is null)
        {
            _logger.LogWarning("The macro menu asked for an unknown dialog {Name}", name);
            return;
        }

        open(window);
    }

    /// <summary>
    /// A macro dialog is shown in a macro shell centred on the window, one of each kind per window.
    /// </summary>
    private void ShowZenlalioForm<T>(Window window, Func<T> create) where T : ZenlalioMacroFormBase
    {
        // The key is the dialog's type name, so each kind opens at most once per window and
        // different kinds can be open together.
        ShowForm(window, ZenlalioFormKeyPrefix + typeof(T).Name, hwnd =>
        {
            var form = create();
            // The shell takes its title, its mode and its size from the form, so these must be set
            // by the time the form's constructor returns.
            var shell = new ZenlalioMacroShellForm(form.Text, form.UsesReactShell, form.DesiredShellClientSize);
            shell.SetContent(form);
            // Shown centred and owned by the Word window of this handle.
            shell.ShowCentered(new IntPtr(hwnd));
            // The shell is recorded as the top-level window, so closing and activating act on the
            // shell and the form closes with it.
            return new OpenForm(form, shell);
        });
    }

    #endregion

    #region 汎用

    public void CloseAllForms(Window? window = null)
    {
        // With no window, the forms and panes of every recorded window are closed.
        if (window is null)
        {
            CloseAllForShutdown();
            return;
        }

        var hwnd = window.Hwnd;
        CloseTaskPanesForWindow(hwnd);
        CloseFormsForWindow(hwnd);
    }

    public void CloseAllForShutdown()
    {
        // The handles are copied because each close can remove the window's entry from _windows
        // through ForgetIfEmpty.
        foreach (var hwnd in _windows.Keys.ToList())
        {
            CloseTaskPanesForWindow(hwnd);
            CloseFormsForWindow(hwnd);
        }
    }

    public void CloseTaskPanesForWindow(int hwnd)
        => CloseTaskPanes(hwnd, _ => true);

    public void CloseFormsForWindow(int hwnd)
    {
        if (!_windows.TryGetValue(hwnd, out var entry))
        {
            return;
        }

        // The keys are copied first because entries are removed inside the loop. Each entry is
        // removed before it is closed, so a close that re-enters this service does not find it
        // again.
        foreach (var key in entry.Forms.Keys.ToList())
        {
            var open = entry.Forms[key];
            entry.Forms.Remove(key);
            // Each form is closed in its own Run, so one failing close does not stop the rest.
            _exceptionCatcher.Run(nameof(CloseFormsForWindow), () =>
            {
                // A form the user already closed is disposed; Close and Dispose are skipped for
                // it, but its record is still removed.
                if (!open.TopLevel.IsDisposed)
                {
                    open.TopLevel.Close();
                    open.TopLevel.Dispose();
                }
            }, false);
        }

        ForgetIfEmpty(hwnd, entry);
    }

    public bool IsFormOpen<T>(int hwnd) where T : BaseWebViewForm
        => GetForm<T>(hwnd) is not null;

    /// <summary>
    /// Looks at the window's forms and at the forms its panes show.
    /// </summary>
    public T? GetForm<T>(int hwnd) where T : BaseWebViewForm
    {
        if (!_windows.TryGetValue(hwnd, out var entry))
        {
            return null;
        }

        // Stand-alone forms are searched first, then forms hosted in a WebViewFormTaskPane, then
        // any web-view forms placed directly in a pane's controls. The first one of type T that is
        // not disposed wins.
        var forms = entry.Forms.Values.Select(open => open.Form)
            .Concat(entry.TaskPanes.Values.Select(open => open.Pane).OfType<WebViewFormTaskPane>().Select(pane => pane.Form))
            .Concat(entry.TaskPanes.Values.SelectMany(open => open.Pane.Controls.OfType<BaseWebViewForm>()));
        return forms.OfType<T>().FirstOrDefault(form => !form.IsDisposed);
    }

    public T? GetTaskPane<T>(int hwnd) where T : BaseTaskPane
    {
        if (!_windows.TryGetValue(hwnd, out var entry))
        {
            return null;
        }

        // If several panes are of type T, the first recorded one that is not disposed is returned.
        return entry.TaskPanes.Values.Select(open => open.Pane).OfType<T>().FirstOrDefault(pane => !pane.IsDisposed);
    }

    public void BroadcastDocumentValid(int hwnd) => BroadcastDocumentState(hwnd, true);

    public void BroadcastDocumentInvalid(int hwnd) => BroadcastDocumentState(hwnd, false);

    private void BroadcastDocumentState(int hwnd, bool valid)
    {
        if (!_windows.TryGetValue(hwnd, out var entry))
        {
            return;
        }

        foreach (var pane in entry.TaskPanes.Values.Select(open => open.Pane).OfType<WebViewFormTaskPane>())
        {
            // Only page forms that are still alive are told. Other pane kinds, and forms that have
            // not been created yet, are skipped.
            if (pane.Form is PageTaskPaneForm { IsDisposed: false } form)
            {
                _exceptionCatcher.Run(nameof(BroadcastDocumentState), () => form.SendDocumentState(valid), false);
            }
        }
    }

    #endregion

    #region ラウグ・類似条文検索・書誌履歴

    public void OpenMellatiaArticleSearchTaskpane(Window window, IDocumentOperationService documentOperationService)
    {
        // The pane needs both the token provider and the user info service. If either is missing,
        // a warning is logged and nothing is opened.
        if (!HasMellatiaServices(nameof(ArticleSearch))) return;
        var pane = ShowTaskPane(window, nameof(ArticleSearch), hwnd => new ArticleSearch(_userId, _exceptionCatcher,
            _messageDispatcher, _tokenProvider!, documentOperationService, _mellatiaUserInfoService!, hwnd), out var created);
        // The web view is started only once per pane. A reused pane already has it.
        if (created) pane.InitializeWebView2Async();
    }

    public void OpenSimilarArticleTaskPane(Window window, IDocumentOperationService documentOperationService, string? text)
    {
        if (!HasMellatiaServices(nameof(SimilarArticle))) return;
        var pane = ShowTaskPane(window, nameof(SimilarArticle), hwnd => new SimilarArticle(_userId, _exceptionCatcher,
            _messageDispatcher, _tokenProvider!, documentOperationService, _mellatiaUserInfoService!, hwnd), out var created);
        if (created) pane.InitializeWebView2Async();
        // The text goes to reused panes as well, so a new selection reaches a pane that is already
        // open. The returned task is not awaited.
        if (text is not null)
        {
            _ = pane.SendSelectedChunkText(text);
        }
    }

    public void OpenMellatiaSimilarDocumentTaskpane(Window window, IDocumentOperationService documentOperationService)
    {
        if (!HasMellatiaServices(nameof(SimilarDocument))) return;
        var pane = ShowTaskPane(window, nameof(SimilarDocument), hwnd => new SimilarDocument(_userId, _exceptionCatcher,
            _messageDispatcher, _tokenProvider!, documentOperationService, _mellatiaUserInfoService!,
            () => GetMellatiaSavedContext(hwnd), hwnd), out var created);
        if (created) pane.InitializeWebView2Async();
    }

    public void OpenDocumentHistoryTaskPane(Window window, IDocumentOperationService documentOperationService)
    {
        if (!HasMellatiaServices(nameof(DocumentHistory))) return;
        var pane = ShowTaskPane(window, nameof(DocumentHistory), hwnd => new DocumentHistory(_userId, _exceptionCatcher,
            _messageDispatcher, _tokenProvider!, documentOperationService, _mellatiaUserInfoService!,
            () => GetMellatiaSavedContext(hwnd), hwnd), out var created);
        if (created) pane.InitializeWebView2Async();
    }

    public void CloseMellatiaArticleSearchTaskPane(Window window)
        => CloseTaskPanes(window.Hwnd, key => key == nameof(ArticleSearch));

    public void CloseMellatiaSimilarDocumentTaskPane(Window window)
        => CloseTaskPanes(window.Hwnd, key => key == nameof(SimilarDocument));

    /// <summary>
    /// The save pane goes to the window of that handle when a pane or form was opened for it
    /// before, and to the active window otherwise. Its page's save request goes to the hidden web
    /// view service, which the add-in makes in Mellatia mode only (elsewhere the request is dropped).
    /// </summary>
    public void OpenMellatiaSaveTaskPane(int hwnd)
    {
        if (!HasMellatiaServices(nameof(MellatiaSaveTaskPane))) return;
        // The window is known only if an earlier open for this handle recorded one and the entry
        // has not been forgotten since. Otherwise it is null and the pane goes to the active
        // window.
        var window = _windows.TryGetValue(hwnd, out var entry) ? entry.Window : null;
        var pane = ShowTaskPane(hwnd, window, nameof(MellatiaSaveTaskPane), _ => new MellatiaSaveTaskPane(_userId,
            _exceptionCatcher, _messageDispatcher, _tokenProvider!, _mellatiaUserInfoService!), out var created);
        // The save handler is attached only when the pane is new, so reopening an existing pane
        // never adds a second handler or a second save per request. Without the hidden web view
        // service, no handler is attached and save requests go nowhere.
        if (created && HiddenWebviewService.TryGetInstance() is { } hiddenWebviewService && pane.SaveForm is { } form)
            form.OnSaveRequested += (_, payload) => _ = _exceptionCatcher.RunAsync(nameof(MellatiaSaveForm.OnSaveRequested),
                () => SaveInMellatiaAsync(hiddenWebviewService, form, hwnd, window?.Document, payload));
    }

    /// <summary>
    /// A document the window saved in Mellatia before (it has a saved context) is updated there;
    /// any other is saved as a new one. The pane is told when it finished, whatever the outcome
    /// (the service reports failures in a toast).
    /// </summary>
    private async System.Threading.Tasks.Task SaveInMellatiaAsync(IHiddenWebviewService hiddenWebviewService, MellatiaSaveForm form,
        int hwnd, Document? document, RequestSaveDocumentInMellatiaMessagePayload payload)
    {
        try
        {
            // With no saved-context service, saved is null, so every save is a new document.
            var saved = _mellatiaSavedContextService?.GetMellatiaSavedContext(hwnd);
            // A document the window has already saved in Mellatia is updated under its stored
            // project and document ids. Otherwise a new document is created.
            if (saved == null)
                await hiddenWebviewService.SaveNewDocumentInMellatia(payload, document, hwnd);
            else
                await hiddenWebviewService.UpdateDocumentInMellatia(saved.ProjectId, saved.DocumentId, payload.DocumentName, document, hwnd);
        }
        finally
        {
            // Runs on failure too, so the page is never left waiting for a finished message; the
            // exception still goes on to RunAsync.
            form.SendSaveFinishedMessage();
        }
    }

    public MellatiaSaveForm? CreateMellatiaSaveForm()
    {
        // Unlike the pane openers, this returns null without logging anything.
        if (_tokenProvider is null || _mellatiaUserInfoService is null)
        {
            return null;
        }

        return new MellatiaSaveForm(_exceptionCatcher, _messageDispatcher, _tokenProvider, _mellatiaUserInfoService);
    }

    private MellatiaSavedContext GetMellatiaSavedContext(int hwnd)
        => _mellatiaSavedContextService?.GetMellatiaSavedContext(hwnd)!;

    private bool HasMellatiaServices(string pane)
    {
        if (_tokenProvider is not null && _mellatiaUserInfoService is not null)
        {
            return true;
        }

        // The pane name is logged, so it is clear which open was refused.
        _logger.LogWarning("{Pane} needs the sign-in services, which the add-in did not give; it is not opened", pane);
        return false;
    }

    #endregion

    #region 比較

    public void OpenDiffViewerForm(Window window, IDocumentOperationService documentOperationService)
        => OpenDiffViewerTaskPane(window, documentOperationService);

    /// <summary>
    /// The diff is shown again each time, from the document as it is now.
    /// </summary>
    public void OpenDiffViewerTaskPane(Window window, IDocumentOperationService documentOperationService)
    {
        var pane = ShowTaskPane(window, nameof(DiffViewerTaskPane), _ => new DiffViewerTaskPane(_userId,
            documentOperationService, _formSettings, _exceptionCatcher, _messageDispatcher));
        // Called for new and reused panes alike, so the diff always matches the document's current
        // state.
        pane.ShowDiff();
    }

    /// <summary>
    /// Each open diff viewer is told again that its page is initialized, which sends the page the
    /// stored settings (DiffViewerForm answers every "Initialized" with them).
    /// </summary>
    public void BroadcastDiffViewerSettings()
    {
        // Serialized once, and the same message string goes to every viewer.
        var initialized = JsonConvert.SerializeObject(new BaseMessageType("Initialized"), SharedJsonSerializerSettings.UpperCase);
        // Listed first so that a viewer reacting to the message cannot change the collections
        // while they are being walked.
        foreach (var form in _windows.Values
                     .SelectMany(entry => entry.TaskPanes.Values)
                     .Select(open => open.Pane)
                     .OfType<DiffViewerTaskPane>()
                     .SelectMany(pane => pane.Controls.OfType<DiffViewerForm>())
                     .Where(form => !form.IsDisposed)
                     .ToList())
        {
            _exceptionCatcher.Run(nameof(BroadcastDiffViewerSettings), () => form.MessageReceived(initialized), false);
        }
    }

    #endregion

    #region ハイパーリンク・メニュー連携

    public void OpenHlinkTaskPane(Window window, HlinkPlugin hlinkPlugin, IDocumentOperationService documentOperationService)
    {
        ShowTaskPane(window, HlinkKey, hwnd => CreateFormTaskPane(hwnd, Strings.HlinkTaskPaneTitle,
            () => new HlinkListForm(hlinkPlugin, _userId, _formSettings, documentOperationService, _messageDispatcher,
                _exceptionCatcher)));
    }

    public void OpenSharePointTaskPane(Window window, ISharePointIntegrationService sharePointService)
    {
        ShowTaskPane(window, nameof(SharePointTaskPane), hwnd => new SharePointTaskPane(_userId, sharePointService,
            _formSettings, _exceptionCatcher, _messageDispatcher, hwnd));
    }

    public void OpenEldaTaskPane(Window window)
    {
        ShowTaskPane(window, nameof(EldaTaskPane), hwnd => new EldaTaskPane(_userId, _exceptionCatcher,
            _messageDispatcher, hwnd));
    }

    public void OpenNotebookTaskPane(Window window, IElsaServerService server)
    {
        ShowTaskPane(window, nameof(NotebookTaskPane), hwnd => new NotebookTaskPane(_userId, server,
            _exceptionCatcher, _messageDispatcher, hwnd));
    }

    public void OpenD1LawTaskPane(Window window)
    {
        ShowTaskPane(window, nameof(D1LawTaskPane), hwnd => new D1LawTaskPane(_userId, _exceptionCatcher,
            _messageDispatcher, hwnd));
    }

    public void OpenPasswordListForm(Window window)
    {
        ShowTaskPane(window, nameof(PasswordListTaskPane), hwnd => new PasswordListTaskPane(_userId, _passwordStore,
            _exceptionCatcher, _messageDispatcher, hwnd));
    }

    public void OpenTeamCommentTaskPane(Window window)
    {
        // The document is taken from the window when the pane is created, and the pane keeps that
        // document.
        ShowTaskPane(window, nameof(TeamCommentTaskPane), hwnd => new TeamCommentTaskPane(_userId, window.Document,
            _exceptionCatcher, _messageDispatcher, hwnd));
    }

    public void OpenBoxTaskPane(Window window)
    {
        // Without the Box service, a warning is logged and no pane is opened.
        if (_boxIntegrationService is null)
        {
            _logger.LogWarning("The Box pane needs the Box service, which the add-in did not give; it is not opened");
            return;
        }

        ShowTaskPane(window, nameof(BoxTaskPane), hwnd => new BoxTaskPane(_userId, _exceptionCatcher,
            _messageDispatcher, _boxIntegrationService, hwnd));
    }

    public void OpenAuthorChangerTaskPane(Window window, Document document)
    {
        ShowTaskPane(window, nameof(AuthorChangerTaskPane), hwnd => new AuthorChangerTaskPane(_userId, document,
            _exceptionCatcher, _messageDispatcher, hwnd));
    }

    public void CloseAuthorChangerTaskPane(Window window)
        => CloseTaskPanes(window.Hwnd, key => key == nameof(AuthorChangerTaskPane));

    public void OpenDocumentSearchTaskPane(Window window, IDocumentOperationService documentOperationService,
        RgoService rgoService)
    {
        ShowTaskPane(window, DocumentSearchKey, hwnd => CreateFormTaskPane(hwnd, Strings.DocumentSearchTaskPaneTitle,
            () => new DocumentSearchForm(_userId, documentOperationService, _formSettings, _exceptionCatcher,
                _messageDispatcher, rgoService, _appSettings)));
    }

    /// <summary>
    /// The form reads the document of the window it was opened for.
    /// </summary>
    public void OpenSimilaritySearchTaskPane(Window window, IElsaServerService server, string? initialQuery)
    {
        ShowTaskPane(window, SimilaritySearchKey, hwnd => CreateFormTaskPane(hwnd, Strings.SimilaritySearchTaskPaneTitle,
            () => new SimilaritySearchForm(_userId, server, _formSettings, _exceptionCatcher, _messageDispatcher,
                initialQuery, () => new DocumentOperationService.DocumentOperationService(window.Document))));
    }

    public void OpenPassiveVoiceTaskPane(Window window, INorsadexLintService linter,
        VirtualDocumentService.VirtualDocumentService documentDataService,
        IDocumentOperationService documentOperationService)
    {
        ShowTaskPane(window, nameof(PassiveVoiceTaskPane), hwnd => new PassiveVoiceTaskPane(_userId, linter,
            documentDataService, documentOperationService, _formSettings, _exceptionCatcher, _messageDispatcher, hwnd));
    }

    public void OpenStyleProofreadingTaskPane(Window window, VirtualDocumentService.VirtualDocumentService documentDataService,
        IDocumentOperationService documentOperationService, ISelectionHistoryService selectionHistoryService)
    {
        // Both the parser and the check are needed; if either is missing, nothing is opened.
        if (_ooxmlParsedDocumentProvider is null || _styleProofreadingService is null)
        {
            _logger.LogWarning("The style proofreading pane needs its check and the document parser, which the "
                + "add-in did not give; it is not opened");
            return;
        }

        ShowTaskPane(window, nameof(StyleProofreadingTaskPane), hwnd => new StyleProofreadingTaskPane(_userId,
            documentOperationService, documentDataService, _ooxmlParsedDocumentProvider, _styleProofreadingService,
            selectionHistoryService, _formSettings, _exceptionCatcher, _messageDispatcher, hwnd));
    }

    public void OpenNumberingSequenceCheckTaskPane(Window window,
        VirtualDocumentService.VirtualDocumentService documentDataService,
        IDocumentOperationService documentOperationService, ISelectionHistoryService selectionHistoryService)
    {
        // Both the parser and the check are needed; if either is missing, nothing is opened.
        if (_ooxmlParsedDocumentProvider is null || _numberingSequenceCheckService is null)
        {
            _logger.LogWarning("The numbering check pane needs its check and the document parser, which the "
                + "add-in did not give; it is not opened");
            return;
        }

        ShowTaskPane(window, nameof(NumberingSequenceCheckTaskPane), hwnd => new NumberingSequenceCheckTaskPane(_userId,
            documentOperationService, documentDataService, _ooxmlParsedDocumentProvider, _numberingSequenceCheckService,
            selectionHistoryService, _formSettings, _exceptionCatcher, _messageDispatcher, hwnd,
            hostWindowResolver: () => window));
    }

    #endregion

    #region 設定

    public void OpenSettingForm(Window window, IDocumentOperationService documentOperationService)
    {
        ShowForm(window, nameof(SettingForm), hwnd =>
        {
            var form = new SettingForm(_userId, documentOperationService, _formSettings, _exceptionCatcher,
                _messageDispatcher, _appSettings);
            // Shown owned by the Word window, so it stays above that window.
            form.Show(new WordWindowHandle(new IntPtr(hwnd)));
            // The web view is initialized after Show, only when the form is newly created. An
            // activated existing form is left as it is.
            form.EnsureWebViewInitialized();
            // The form is its own top-level window, unlike the macro dialogs.
            return new OpenForm(form, form);
        });
    }

    public void OpenBetaFeatureForm(Window window)
    {
        ShowForm(window, nameof(BetaFeatureForm), hwnd =>
        {
            var form = new BetaFeatureForm(_userId, _formSettings, _exceptionCatcher);
            form.Show(new WordWindowHandle(new IntPtr(hwnd)));
            form.EnsureWebViewInitialized();
            return new OpenForm(form, form);
        });
    }

    #endregion

    #region 開閉

    private T ShowTaskPane<T>(Window window, string key, Func<int, T> create) where T : BaseTaskPane
        => ShowTaskPane(window.Hwnd, window, key, create, out _);

    private T ShowTaskPane<T>(Window window, string key, Func<int, T> create, out bool created) where T : BaseTaskPane
        => ShowTaskPane(window.Hwnd, window, key, create, out created);

    /// <summary>
    /// Shows the window's pane under <paramref name="key"/> again, or creates it, adds it to the
    /// custom task panes of <paramref name="window"/> (of the active window when null) and sets it
    /// up with its TaskPaneSettings.
    /// </summary>
    private T ShowTaskPane<T>(int hwnd, Window? window, string key, Func<int, T> create, out bool created)
        where T : BaseTaskPane
    {
        // The window's entry is made or fetched first, so a pane created here is recorded under
        // the same handle that the close and lookup methods use later.
        var entry = EntryFor(hwnd, window);
        // At most one pane per key per window. A second open with the same key shows the existing
        // pane rather than adding another custom task pane.
        if (entry.TaskPanes.TryGetValue(key, out var open))
        {
            // A pane that was disposed without passing through CloseTaskPanes still has a stale
            // record. That record is dropped and a new pane is built in its place.
            if (!open.Pane.IsDisposed)
            {
                // Reuse only makes the pane visible again. Its settings and page are left as they
                // were, so reopen-time work such as InitializeWebView2Async, ShowDiff or sending
                // text is left to the caller.
                open.CustomTaskPane.Visible = true;
                created = false;
                return (T)open.Pane;
            }

            entry.TaskPanes.Remove(key);
        }

        var pane = create(hwnd);
        // With no Word window, which happens when only a handle was given and no earlier open
        // recorded one, the pane is added to the custom task panes of whichever window is active.
        var customTaskPane = window is null
            ? _customTaskPanes.Add(pane, pane.Name)
            : _customTaskPanes.Add(pane, pane.Name, window);
        // The pane is recorded before its settings are applied, so if ApplyToTaskPane throws, the
        // pane is still found and removed by a later close.
        entry.TaskPanes[key] = new OpenTaskPane(customTaskPane, pane);
        // Settings are applied only after Add, because the CustomTaskPane they act on exists only
        // from then. The scale comes from this handle's monitor, e.g. 144 on a 150% monitor.
        pane.TaskPaneSettings.ApplyToTaskPane(customTaskPane, DpiOf(hwnd));
        created = true;
        return pane;
    }

    /// <summary>
    /// Activates the window's form under <paramref name="key"/>, or creates and shows it.
    /// </summary>
    private void ShowForm(Window window, string key, Func<int, OpenForm> createAndShow)
    {
        var hwnd = window.Hwnd;
        var entry = EntryFor(hwnd, window);
        if (entry.Forms.TryGetValue(key, out var open))
        {
            if (!open.TopLevel.IsDisposed)
            {
                open.TopLevel.Activate();
                return;
            }

            entry.Forms.Remove(key);
        }

        entry.Forms[key] = createAndShow(hwnd);
    }

    private WebViewFormTaskPane CreateFormTaskPane(int hwnd, string title, Func<TaskPaneWebViewForm> createForm)
        => new(_userId, _exceptionCatcher, _messageDispatcher, hwnd, title, new TaskPaneSettings(), createForm);

    private void CloseTaskPanes(int hwnd, Func<string, bool> matches)
    {
        if (!_windows.TryGetValue(hwnd, out var entry))
        {
            return;
        }

        // The matching keys are copied before any removal. With a predicate of `_ => true`, this
        // closes every pane of the window.
        foreach (var key in entry.TaskPanes.Keys.Where(matches).ToList())
        {
            var open = entry.TaskPanes[key];
            entry.TaskPanes.Remove(key);
            _exceptionCatcher.Run(nameof(CloseTaskPanes), () =>
            {
                // The pane leaves the custom task panes before it is disposed, so the collection
                // never holds a disposed control.
                _customTaskPanes.Remove(open.CustomTaskPane);
                open.Pane.Dispose();
            }, false);
        }

        ForgetIfEmpty(hwnd, entry);
    }

    private WindowEntry EntryFor(int hwnd, Window? window)
    {
        if (!_windows.TryGetValue(hwnd, out var entry))
        {
            entry = new WindowEntry();
            _windows[hwnd] = entry;
        }

        // A call that knows only the handle passes null and keeps the window an earlier open
        // recorded. A call with a window replaces it.
        entry.Window = window ?? entry.Window;
        return entry;
    }

    private void ForgetIfEmpty(int hwnd, WindowEntry entry)
    {
        // An entry is removed once nothing is open in it, and its recorded Window goes with it. A
        // later OpenMellatiaSaveTaskPane for that handle therefore falls back to the active
        // window.
        if (entry.TaskPanes.Count == 0 && entry.Forms.Count == 0)
        {
            _windows.Remove(hwnd);
        }
    }

    /// <summary>
    /// The DPI of the window's monitor, 96 where Windows cannot tell it.
    /// </summary>
    private static int DpiOf(int hwnd)
    {
        try
        {
            // A return of 0 from GetDpiForWindow, for example for a handle that is not a window,
            // falls back to 96.
            var dpi = Win32.GetDpiForWindow(new IntPtr(hwnd));
            // 96 is the 100% scale, so panes are sized as unscaled.
            return dpi > 0 ? dpi : DefaultDpi;
        }
        catch (Exception)
        {
            // GetDpiForWindow is missing before Windows 10 1607.
            return DefaultDpi;
        }
    }

    /// <summary>
    /// The panes and forms one Word window has open, and the window they were opened for.
    /// </summary>
    private sealed class WindowEntry
    {
        /// <summary>
        /// The window given by the most recent open that had one; null until then.
        /// </summary>
        public Window? Window { get; set; }

        public Dictionary<string, OpenTaskPane> TaskPanes { get; } = new();

        public Dictionary<string, OpenForm> Forms { get; } = new();
    }

    /// <summary>
    /// The custom task pane is kept alongside the control so the pane can be made visible again and
    /// removed from the collection.
    /// </summary>
    private sealed record OpenTaskPane(CustomTaskPane CustomTaskPane, BaseTaskPane Pane);

    /// <summary>
    /// A form and the top-level window that shows it: the form itself, or the macro shell around it.
    /// </summary>
    private sealed record OpenForm(BaseWebViewForm Form, Form TopLevel);

    #endregion
}
