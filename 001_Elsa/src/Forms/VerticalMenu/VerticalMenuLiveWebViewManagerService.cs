/*
 * Wraps another web view manager service so that commands from the vertical menu act on the window
 * and renderer found when the command runs, not on the arguments the caller passed. Most methods
 * that take a window hand an action key to the target resolver. If the lookup succeeds, the method
 * calls the same-named inner method with the resolved window and, where needed, with plugins and
 * services read from the resolved MellatiaRenderer. If the lookup fails, it returns without
 * calling the inner service. Calls keyed by hwnd or taking no window are forwarded unchanged, as
 * are the global close, broadcast, getter and factory members. A few open methods also stop early
 * when the renderer lacks a plugin the pane needs.
 */
using System;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.MellatiaSaveForm;
using Elsa.Plugins.CommentPlugin;
using Elsa.Plugins.Hlink;
using Elsa.Plugins.LawNamePlugin;
using Elsa.Plugins.LintPlugin;
using Elsa.Plugins.NotationUnifyPlugin;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Plugins.YoujiyougoPlugin;
using Elsa.Properties;
using Elsa.Renderer;
using Elsa.Services;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.ElsaServer;
using Elsa.Services.LintService;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.SharePointIntegrationService;
using Elsa.Services.VirtualDocumentService;
using Elsa.Services.WebViewManager;
using Microsoft.Office.Interop.Word;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Forms.VerticalMenu;

/// <summary>
/// Resolves the live window and its MellatiaRenderer when a command runs
/// and delegates to the inner web view manager service with them.
/// </summary>
internal sealed class VerticalMenuLiveWebViewManagerService : IWebViewManagerService
{
    /// <summary>
    /// The wrapped service that does the real opening and closing. Every public member either
    /// forwards to it or returns without reaching it.
    /// </summary>
    private readonly IWebViewManagerService _inner;
    /// <summary>
    /// Maps an action key to the live window, and for most commands to its renderer. Its false
    /// result is what turns a command into a silent no-op here.
    /// </summary>
    private readonly IVerticalMenuTargetResolver _targetResolver;

    /// <summary>
    /// Both dependencies are stored as given. Nothing here checks them for null, so a null one
    /// fails only when a method first dereferences it.
    /// </summary>
    public VerticalMenuLiveWebViewManagerService(IWebViewManagerService inner,
        IVerticalMenuTargetResolver targetResolver)
    {
        _inner = inner;
        _targetResolver = targetResolver;
    }

    /// <summary>
    /// Form settings are not tied to a window, so they are forwarded with no resolution step.
    /// </summary>
    public void UpdateFormSettings(FormSettings formSettings)
        => _inner.UpdateFormSettings(formSettings);

    #region 定義

    /// <summary>
    /// The caller's window, lint plugin and document service are not read. The resolved window and
    /// the renderer's LintPlugin and DocumentOperationService are passed instead, so the form binds
    /// to what the resolver reports at this moment. On a failed lookup no form opens.
    /// </summary>
    public void OpenDefinitionForm(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenDefinitionForm,
                out var liveWindow, out var renderer)) return;

        _inner.OpenDefinitionForm(liveWindow, renderer.LintPlugin, renderer.DocumentOperationService);
    }

    /// <summary>
    /// Follows the definition form's pattern, and also passes the renderer's NumberingPlugin in
    /// place of the caller's.
    /// </summary>
    public void OpenOrthographicVariationTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenOrthographicVariationTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenOrthographicVariationTaskPane(liveWindow, renderer.LintPlugin,
            renderer.DocumentOperationService, renderer.NumberingPlugin);
    }

    /// <summary>
    /// Same substitution as the other definition panes: the window and all three collaborators come
    /// from the resolved target.
    /// </summary>
    public void OpenMissedCorrectionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenMissedCorrectionTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenMissedCorrectionTaskPane(liveWindow, renderer.LintPlugin,
            renderer.DocumentOperationService, renderer.NumberingPlugin);
    }

    /// <summary>
    /// Resolves under its own action key, then passes the renderer's lint plugin, document service
    /// and numbering plugin.
    /// </summary>
    public void OpenUnlinkedNumberingAnchorsTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenUnlinkedNumberingAnchorsTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenUnlinkedNumberingAnchorsTaskPane(liveWindow, renderer.LintPlugin,
            renderer.DocumentOperationService, renderer.NumberingPlugin);
    }

    /// <summary>
    /// Same resolve-then-substitute sequence as the neighbouring definition panes.
    /// </summary>
    public void OpenDefinitionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenDefinitionTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenDefinitionTaskPane(liveWindow, renderer.LintPlugin,
            renderer.DocumentOperationService, renderer.NumberingPlugin);
    }

    /// <summary>
    /// Closing needs only a window, so it goes through CloseWithLiveWindow. The caller's window is
    /// dropped, and a failed lookup closes nothing.
    /// </summary>
    public void CloseDefinitionForm(Window window)
        => CloseWithLiveWindow(VerticalMenuMenuActions.CloseDefinitionForm, _inner.CloseDefinitionForm);

    #endregion

    #region チェック

    /// <summary>
    /// All three collaborators are taken from the renderer, and the caller's copies are ignored.
    /// </summary>
    public void OpenCheckForm(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService,
        NumberingPlugin numberingPlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenCheckForm, out var liveWindow, out var renderer))
            return;

        _inner.OpenCheckForm(liveWindow, renderer.LintPlugin, renderer.DocumentOperationService, renderer.NumberingPlugin);
    }

    /// <summary>
    /// The three optional plugin arguments are ignored like the rest. The renderer's IfEnabled
    /// values go in their place and may be null, which the inner signature allows. For example, if
    /// only the law-name value is non-null, the pane opens with the youjiyougo and notation-unify
    /// arguments set to null.
    /// </summary>
    public void OpenCheckTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService,
        NumberingPlugin numberingPlugin, YoujiyougoPlugin? youjiyougoPlugin = null, NotationUnifyPlugin? notationUnifyPlugin = null,
        LawNamePlugin? lawNamePlugin = null)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenCheckTaskPane, out var liveWindow, out var renderer))
            return;

        _inner.OpenCheckTaskPane(liveWindow, renderer.LintPlugin, renderer.DocumentOperationService,
            renderer.NumberingPlugin, renderer.YoujiyougoPluginIfEnabled, renderer.NotationUnifyPluginIfEnabled,
            renderer.LawNamePluginIfEnabled);
    }

    /// <summary>
    /// Unlike the combined check pane, this pane needs its plugin. YoujiyougoPluginIfEnabled is
    /// read once into a local, so the null test and the call see the same instance. When it is
    /// null, the method returns after resolution without opening anything.
    /// </summary>
    public void OpenYoujiyougoCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin,
        YoujiyougoPlugin youjiyougoPlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenYoujiyougoCheckTaskPane,
                out var liveWindow, out var renderer)) return;

        var liveYoujiyougoPlugin = renderer.YoujiyougoPluginIfEnabled;
        if (liveYoujiyougoPlugin == null) return;

        _inner.OpenYoujiyougoCheckTaskPane(liveWindow, renderer.LintPlugin, renderer.DocumentOperationService,
            renderer.NumberingPlugin, liveYoujiyougoPlugin);
    }

    /// <summary>
    /// Same shape as the youjiyougo pane: resolve first, then return without opening if
    /// NotationUnifyPluginIfEnabled is null.
    /// </summary>
    public void OpenNotationUnifyCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin,
        NotationUnifyPlugin notationUnifyPlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenNotationUnifyCheckTaskPane,
                out var liveWindow, out var renderer)) return;

        var liveNotationUnifyPlugin = renderer.NotationUnifyPluginIfEnabled;
        if (liveNotationUnifyPlugin == null) return;

        _inner.OpenNotationUnifyCheckTaskPane(liveWindow, renderer.LintPlugin, renderer.DocumentOperationService,
            renderer.NumberingPlugin, liveNotationUnifyPlugin);
    }

    /// <summary>
    /// Same shape again, gated on LawNamePluginIfEnabled. The resolver is still consulted before
    /// the plugin is checked.
    /// </summary>
    public void OpenLawNameCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin, LawNamePlugin lawNamePlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenLawNameCheckTaskPane, out var liveWindow, out var renderer))
            return;

        var liveLawNamePlugin = renderer.LawNamePluginIfEnabled;
        if (liveLawNamePlugin == null) return;

        _inner.OpenLawNameCheckTaskPane(liveWindow, renderer.LintPlugin, renderer.DocumentOperationService,
            renderer.NumberingPlugin, liveLawNamePlugin);
    }

    /// <summary>
    /// Window-only close, routed through the resolver under the check form's close key.
    /// </summary>
    public void CloseCheckForm(Window window)
        => CloseWithLiveWindow(VerticalMenuMenuActions.CloseCheckForm, _inner.CloseCheckForm);

    #endregion

    #region コメント

    /// <summary>
    /// The comment plugin is read from renderer.CommentPlugin rather than from the argument.
    /// </summary>
    public void OpenCommentForm(Window window, CommentPlugin commentPlugin, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenCommentForm, out var liveWindow, out var renderer))
            return;

        _inner.OpenCommentForm(liveWindow, renderer.CommentPlugin, renderer.DocumentOperationService);
    }

    /// <summary>
    /// Same substitution as the comment form, under the task pane's own action key.
    /// </summary>
    public void OpenCommentTaskPane(Window window, CommentPlugin commentPlugin, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenCommentTaskPane, out var liveWindow, out var renderer))
            return;

        _inner.OpenCommentTaskPane(liveWindow, renderer.CommentPlugin, renderer.DocumentOperationService);
    }

    /// <summary>
    /// Closes against the resolved window, not the one passed in.
    /// </summary>
    public void CloseCommentForm(Window window)
        => CloseWithLiveWindow(VerticalMenuMenuActions.CloseCommentForm, _inner.CloseCommentForm);

    #endregion

    #region 章名

    /// <summary>
    /// The outline form takes the renderer's NumberingPlugin and document service.
    /// </summary>
    public void OpenOutlineForm(Window window, NumberingPlugin numberingPlugin, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenOutlineForm, out var liveWindow, out var renderer))
            return;

        _inner.OpenOutlineForm(liveWindow, renderer.NumberingPlugin, renderer.DocumentOperationService);
    }

    #endregion

    #region 岡口マクロ

    /// <summary>
    /// These forms need only a window. Each passes its own action key and the matching inner method
    /// group to OpenWithLiveWindow, so every new entry needs both a constant in
    /// VerticalMenuMenuActions and a line of this shape.
    /// </summary>
    public void OpenZenlalioFormatForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioFormatForm, _inner.OpenZenlalioFormatForm);

    public void OpenZenlalioDateForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioDateForm, _inner.OpenZenlalioDateForm);

    public void OpenZenlalioFullWidthForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioFullWidthForm, _inner.OpenZenlalioFullWidthForm);

    public void OpenZenlalioNaturalPersonForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioNaturalPersonForm, _inner.OpenZenlalioNaturalPersonForm);

    public void OpenZenlalioCorporateForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioCorporateForm, _inner.OpenZenlalioCorporateForm);

    public void OpenZenlalioAgentForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioAgentForm, _inner.OpenZenlalioAgentForm);

    public void OpenZenlalioPropertyForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioPropertyForm, _inner.OpenZenlalioPropertyForm);

    public void OpenZenlalioInterestForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioInterestForm, _inner.OpenZenlalioInterestForm);

    public void OpenZenlalioPostNumberingForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioPostNumberingForm, _inner.OpenZenlalioPostNumberingForm);

    public void OpenZenlalioContractIndentForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioContractIndentForm, _inner.OpenZenlalioContractIndentForm);

    public void OpenZenlalioFinalizeForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioFinalizeForm, _inner.OpenZenlalioFinalizeForm);

    public void OpenZenlalioArticleNumberRepairForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioArticleNumberRepairForm, _inner.OpenZenlalioArticleNumberRepairForm);

    /// <summary>
    /// The macro menu pane uses the same window-only path as the individual forms above.
    /// </summary>
    public void OpenZenlalioMacroMenuTaskPane(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenZenlalioMacroMenuTaskPane, _inner.OpenZenlalioMacroMenuTaskPane);

    /// <summary>
    /// Closes the outline form through the window-only path, although it sits in this region.
    /// </summary>
    public void CloseOutlineForm(Window window)
        => CloseWithLiveWindow(VerticalMenuMenuActions.CloseOutlineForm, _inner.CloseOutlineForm);

    #endregion

    #region 汎用

    /// <summary>
    /// The optional window is forwarded exactly as given, null included, without going through the
    /// resolver.
    /// </summary>
    public void CloseAllForms(Window? window = null)
        => _inner.CloseAllForms(window);

    /// <summary>
    /// Shutdown cleanup does not depend on a current window, so it is forwarded directly.
    /// </summary>
    public void CloseAllForShutdown()
        => _inner.CloseAllForShutdown();

    /// <summary>
    /// Calls keyed by hwnd already name their window by handle and skip resolution.
    /// </summary>
    public void CloseTaskPanesForWindow(int hwnd)
        => _inner.CloseTaskPanesForWindow(hwnd);

    public void CloseFormsForWindow(int hwnd)
        => _inner.CloseFormsForWindow(hwnd);

    /// <summary>
    /// Pure pass-through; the form type and handle reach the inner service unchanged.
    /// </summary>
    public bool IsFormOpen<T>(int hwnd) where T : BaseWebViewForm.BaseWebViewForm
        => _inner.IsFormOpen<T>(hwnd);

    #endregion

    #region ラウグ・類似条文検索

    /// <summary>
    /// Only the document operation service comes from the renderer, since this pane takes no
    /// plugin.
    /// </summary>
    public void OpenMellatiaArticleSearchTaskpane(Window window, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenMellatiaArticleSearchTaskpane, out var liveWindow, out var renderer))
            return;

        _inner.OpenMellatiaArticleSearchTaskpane(liveWindow, renderer.DocumentOperationService);
    }

    /// <summary>
    /// The text argument comes from the caller and is forwarded unchanged, possibly null. The
    /// window and document service are swapped for the resolved ones.
    /// </summary>
    public void OpenSimilarArticleTaskPane(Window window, IDocumentOperationService documentOperationService,
        string? text)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenSimilarArticleTaskPane, out var liveWindow, out var renderer))
            return;

        _inner.OpenSimilarArticleTaskPane(liveWindow, renderer.DocumentOperationService, text);
    }

    /// <summary>
    /// Resolves the renderer only to obtain its document operation service.
    /// </summary>
    public void OpenMellatiaSimilarDocumentTaskpane(Window window, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenMellatiaSimilarDocumentTaskpane, out var liveWindow, out var renderer))
            return;

        _inner.OpenMellatiaSimilarDocumentTaskpane(liveWindow, renderer.DocumentOperationService);
    }

    /// <summary>
    /// Both Mellatia task panes close through the window-only path, each under its own key.
    /// </summary>
    public void CloseMellatiaArticleSearchTaskPane(Window window)
        => CloseWithLiveWindow(VerticalMenuMenuActions.CloseMellatiaArticleSearchTaskPane, _inner.CloseMellatiaArticleSearchTaskPane);

    public void CloseMellatiaSimilarDocumentTaskPane(Window window)
        => CloseWithLiveWindow(VerticalMenuMenuActions.CloseMellatiaSimilarDocumentTaskPane, _inner.CloseMellatiaSimilarDocumentTaskPane);

    #endregion

    #region 総則

    #region 書誌履歴

    /// <summary>
    /// The history pane gets the renderer's document service, not the caller's.
    /// </summary>
    public void OpenDocumentHistoryTaskPane(Window window, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenDocumentHistoryTaskPane, out var liveWindow, out var renderer))
            return;

        _inner.OpenDocumentHistoryTaskPane(liveWindow, renderer.DocumentOperationService);
    }

    #endregion

    #region 差分閲覧

    /// <summary>
    /// Same resolve-then-substitute step as the history pane.
    /// </summary>
    public void OpenDiffViewerTaskPane(Window window, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenDiffViewerTaskPane, out var liveWindow, out var renderer))
            return;

        _inner.OpenDiffViewerTaskPane(liveWindow, renderer.DocumentOperationService);
    }

    #endregion

    #region ハイパーリンク

    /// <summary>
    /// The renderer's HlinkPlugin can be null, so it is checked before the inner call, which takes
    /// a non-nullable plugin. With no plugin, nothing opens even though resolution succeeded.
    /// </summary>
    public void OpenHlinkTaskPane(Window window, HlinkPlugin hlinkPlugin, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenHlinkTaskPane, out var liveWindow, out var renderer))
            return;

        var liveHlinkPlugin = renderer.HlinkPlugin;
        if (liveHlinkPlugin == null) return;

        _inner.OpenHlinkTaskPane(liveWindow, liveHlinkPlugin, renderer.DocumentOperationService);
    }

    #endregion

    #region メニュー連携

    #region 保存

    /// <summary>
    /// Only the window is resolved. The SharePoint service comes from the caller, because the
    /// window-only lookup supplies no renderer to provide one.
    /// </summary>
    public void OpenSharePointTaskPane(Window window, ISharePointIntegrationService sharePointService)
    {
        if (!TryResolveWindow(VerticalMenuMenuActions.OpenSharePointTaskPane, out var liveWindow)) return;
        _inner.OpenSharePointTaskPane(liveWindow, sharePointService);
    }

    #endregion

    #region 総則

    /// <summary>
    /// Window-only open; no document or plugin is involved.
    /// </summary>
    public void OpenEldaTaskPane(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenEldaTaskPane, _inner.OpenEldaTaskPane);

    /// <summary>
    /// The server comes from the caller. Only the window is replaced by the resolved one.
    /// </summary>
    public void OpenNotebookTaskPane(Window window, IElsaServerService server)
    {
        if (!TryResolveWindow(VerticalMenuMenuActions.OpenNotebookTaskPane, out var liveWindow)) return;
        _inner.OpenNotebookTaskPane(liveWindow, server);
    }

    /// <summary>
    /// Same window-only path as the other menu panes.
    /// </summary>
    public void OpenD1LawTaskPane(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenD1LawTaskPane, _inner.OpenD1LawTaskPane);

    public void OpenPasswordListForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenPasswordListForm, _inner.OpenPasswordListForm);

    public void OpenTeamCommentTaskPane(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenTeamCommentTaskPane, _inner.OpenTeamCommentTaskPane);

    public void OpenBoxTaskPane(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenBoxTaskPane, _inner.OpenBoxTaskPane);

    #endregion

    #region 比較

    /// <summary>
    /// The key passed is OpenDiffViewerFormFromChuen rather than one named after this method, so
    /// the resolver sees the request under that key.
    /// </summary>
    public void OpenDiffViewerForm(Window window, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenDiffViewerFormFromChuen,
                out var liveWindow, out var renderer))
            return;

        _inner.OpenDiffViewerForm(liveWindow, renderer.DocumentOperationService);
    }

    #endregion

    #region 設定

    /// <summary>
    /// The settings form receives the renderer's document service.
    /// </summary>
    public void OpenSettingForm(Window window, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenSettingForm, out var liveWindow, out var renderer))
            return;

        _inner.OpenSettingForm(liveWindow, renderer.DocumentOperationService);
    }

    /// <summary>
    /// Window-only open through OpenWithLiveWindow.
    /// </summary>
    public void OpenBetaFeatureForm(Window window)
        => OpenWithLiveWindow(VerticalMenuMenuActions.OpenBetaFeatureForm, _inner.OpenBetaFeatureForm);

    #endregion

    #region フォーム操作

    /// <summary>
    /// The broadcast has no window argument, so it is forwarded as is.
    /// </summary>
    public void BroadcastDiffViewerSettings()
        => _inner.BroadcastDiffViewerSettings();

    /// <summary>
    /// Keyed by hwnd, so it bypasses the resolver.
    /// </summary>
    public void OpenMellatiaSaveTaskPane(int hwnd)
        => _inner.OpenMellatiaSaveTaskPane(hwnd);

    #endregion

    #endregion

    /// <summary>
    /// Same substitution as the other definition panes: the resolved window plus the renderer's
    /// lint plugin, document service and numbering plugin.
    /// </summary>
    public void OpenUnusedDefinitionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenUnusedDefinitionTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenUnusedDefinitionTaskPane(liveWindow, renderer.LintPlugin,
            renderer.DocumentOperationService, renderer.NumberingPlugin);
    }

    /// <summary>
    /// The caller's Document is discarded. The pane instead gets the document returned by the
    /// renderer's DocumentOperationService.GetDocument, so it works on the renderer's document.
    /// </summary>
    public void OpenAuthorChangerTaskPane(Window window, Document document)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenAuthorChangerTaskPane,
                out var liveWindow, out var renderer)) return;

        var liveDocument = renderer.DocumentOperationService.GetDocument();
        _inner.OpenAuthorChangerTaskPane(liveWindow, liveDocument);
    }

    /// <summary>
    /// Passes the caller's window straight to the inner service without resolving it, unlike the
    /// other close methods here.
    /// </summary>
    public void CloseAuthorChangerTaskPane(Window window)
        => _inner.CloseAuthorChangerTaskPane(window);

    /// <summary>
    /// The rgo service comes from the caller. Only the window and document service come from the
    /// resolved target.
    /// </summary>
    public void OpenDocumentSearchTaskPane(Window window, IDocumentOperationService documentOperationService,
        RgoService rgoService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenDocumentSearchTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenDocumentSearchTaskPane(liveWindow, renderer.DocumentOperationService, rgoService);
    }

    /// <summary>
    /// Window-only resolution. The server and the possibly null initial query pass through from the
    /// caller.
    /// </summary>
    public void OpenSimilaritySearchTaskPane(Window window, IElsaServerService server, string? initialQuery)
    {
        if (!TryResolveWindow(VerticalMenuMenuActions.OpenSimilaritySearchTaskPane, out var liveWindow)) return;
        _inner.OpenSimilaritySearchTaskPane(liveWindow, server, initialQuery);
    }

    /// <summary>
    /// Swaps in the resolved window and the renderer's document service.
    /// </summary>
    public void OpenIndentTaskPane(Window window, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenIndentTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenIndentTaskPane(liveWindow, renderer.DocumentOperationService);
    }

    /// <summary>
    /// Same substitution as the indent pane.
    /// </summary>
    public void OpenReferenceOutlineTaskPane(Window window, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenReferenceOutlineTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenReferenceOutlineTaskPane(liveWindow, renderer.DocumentOperationService);
    }

    /// <summary>
    /// Document validity broadcasts are addressed by hwnd and forwarded without resolution.
    /// </summary>
    public void BroadcastDocumentValid(int hwnd)
        => _inner.BroadcastDocumentValid(hwnd);
    public void BroadcastDocumentInvalid(int hwnd)
        => _inner.BroadcastDocumentInvalid(hwnd);

    /// <summary>
    /// Lookups by hwnd forward unchanged, and the inner service's result, possibly null, is
    /// returned as is.
    /// </summary>
    public T? GetForm<T>(int hwnd) where T : BaseWebViewForm.BaseWebViewForm
        => _inner.GetForm<T>(hwnd);

    public T? GetTaskPane<T>(int hwnd) where T : BaseTaskPane.BaseTaskPane
        => _inner.GetTaskPane<T>(hwnd);

    /// <summary>
    /// The linter and document data service come from renderer.LinterService and
    /// renderer.DocumentDataService, so none of the caller's three collaborators is used.
    /// </summary>
    public void OpenPassiveVoiceTaskPane(Window window, INorsadexLintService linter,
        VirtualDocumentService documentDataService, IDocumentOperationService documentOperationService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenPassiveVoiceTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenPassiveVoiceTaskPane(liveWindow, renderer.LinterService,
            renderer.DocumentDataService, renderer.DocumentOperationService);
    }

    /// <summary>
    /// The renderer supplies the document data, document operation and selection history services
    /// together.
    /// </summary>
    public void OpenStyleProofreadingTaskPane(Window window, VirtualDocumentService documentDataService,
        IDocumentOperationService documentOperationService, ISelectionHistoryService selectionHistoryService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenStyleProofreadingTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenStyleProofreadingTaskPane(liveWindow, renderer.DocumentDataService,
            renderer.DocumentOperationService, renderer.SelectionHistoryService);
    }

    /// <summary>
    /// Same three renderer services as style proofreading, under a different action key.
    /// </summary>
    public void OpenNumberingSequenceCheckTaskPane(Window window, VirtualDocumentService documentDataService,
        IDocumentOperationService documentOperationService, ISelectionHistoryService selectionHistoryService)
    {
        if (!TryResolveRendererTarget(VerticalMenuMenuActions.OpenNumberingSequenceCheckTaskPane,
                out var liveWindow, out var renderer)) return;

        _inner.OpenNumberingSequenceCheckTaskPane(liveWindow, renderer.DocumentDataService,
            renderer.DocumentOperationService, renderer.SelectionHistoryService);
    }

    /// <summary>
    /// Creation takes no window and is forwarded, returning whatever the inner service produces,
    /// possibly null.
    /// </summary>
    public MellatiaSaveForm.MellatiaSaveForm? CreateMellatiaSaveForm()
        => _inner.CreateMellatiaSaveForm();

    /// <summary>
    /// Forwards to the resolver unchanged. Callers read the out values only after a true result and
    /// otherwise return at once.
    /// </summary>
    private bool TryResolveRendererTarget(string action, out Window window, out MellatiaRenderer renderer)
        => _targetResolver.TryResolveRendererTarget(action, out window, out renderer);

    /// <summary>
    /// Lookup for commands that need a window but no renderer.
    /// </summary>
    private bool TryResolveWindow(string action, out Window window)
        => _targetResolver.TryResolveWindow(action, out window);

    /// <summary>
    /// Invokes open with the resolved window only when the lookup succeeds. The action key goes to
    /// the resolver, never to the inner method.
    /// </summary>
    private void OpenWithLiveWindow(string action, Action<Window> open)
    {
        if (TryResolveWindow(action, out var liveWindow)) open(liveWindow);
    }

    /// <summary>
    /// Same logic as OpenWithLiveWindow; close calls use this name instead.
    /// </summary>
    private void CloseWithLiveWindow(string action, Action<Window> close)
    {
        if (TryResolveWindow(action, out var liveWindow)) close(liveWindow);
    }

    #endregion
}
