using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Plugins.CommentPlugin;
using Elsa.Plugins.Hlink;
using Elsa.Plugins.LawNamePlugin;
using Elsa.Plugins.LintPlugin;
using Elsa.Plugins.NotationUnifyPlugin;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Plugins.YoujiyougoPlugin;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.ElsaServer;
using Elsa.Services.LintService;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.SharePointIntegrationService;
using Microsoft.Office.Interop.Word;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Services.WebViewManager;

/// <summary>
/// Opens, brings back and closes the add-in's task panes and web-view forms, each kept per Word
/// window (by its handle): a second open for the same window shows the pane or form already there.
/// </summary>
public interface IWebViewManagerService
{
    /// <summary>
    /// The settings every page opened from now on is told at start (see
    /// BaseWebViewForm.BuildInitScript).
    /// </summary>
    void UpdateFormSettings(FormSettings formSettings);

    void OpenDefinitionForm(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService);

    void OpenOrthographicVariationTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin);

    void OpenMissedCorrectionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin);

    void OpenUnlinkedNumberingAnchorsTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin);

    void OpenDefinitionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin);

    void CloseDefinitionForm(Window window);

    void OpenCheckForm(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService,
        NumberingPlugin numberingPlugin);

    /// <summary>
    /// The check dashboard; a plugin passed as null is left out of it.
    /// </summary>
    void OpenCheckTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService,
        NumberingPlugin numberingPlugin, YoujiyougoPlugin? youjiyougoPlugin = null,
        NotationUnifyPlugin? notationUnifyPlugin = null, LawNamePlugin? lawNamePlugin = null);

    void OpenYoujiyougoCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin,
        YoujiyougoPlugin youjiyougoPlugin);

    void OpenNotationUnifyCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin,
        NotationUnifyPlugin notationUnifyPlugin);

    void OpenLawNameCheckTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin,
        LawNamePlugin lawNamePlugin);

    void CloseCheckForm(Window window);

    void OpenCommentForm(Window window, CommentPlugin commentPlugin, IDocumentOperationService documentOperationService);

    void OpenCommentTaskPane(Window window, CommentPlugin commentPlugin, IDocumentOperationService documentOperationService);

    void CloseCommentForm(Window window);

    void OpenOutlineForm(Window window, NumberingPlugin numberingPlugin, IDocumentOperationService documentOperationService);

    void OpenZenlalioFormatForm(Window window);

    void OpenZenlalioDateForm(Window window);

    void OpenZenlalioFullWidthForm(Window window);

    void OpenZenlalioNaturalPersonForm(Window window);

    void OpenZenlalioCorporateForm(Window window);

    void OpenZenlalioAgentForm(Window window);

    void OpenZenlalioPropertyForm(Window window);

    void OpenZenlalioInterestForm(Window window);

    void OpenZenlalioPostNumberingForm(Window window);

    void OpenZenlalioContractIndentForm(Window window);

    void OpenZenlalioFinalizeForm(Window window);

    void OpenZenlalioArticleNumberRepairForm(Window window);

    void OpenZenlalioMacroMenuTaskPane(Window window);

    void CloseOutlineForm(Window window);

    /// <summary>
    /// Closes the panes and forms of <paramref name="window"/>, or of every window when it is null.
    /// </summary>
    void CloseAllForms(Window? window = null);

    void CloseAllForShutdown();

    void CloseTaskPanesForWindow(int hwnd);

    void CloseFormsForWindow(int hwnd);

    bool IsFormOpen<T>(int hwnd) where T : BaseWebViewForm;

    void OpenMellatiaArticleSearchTaskpane(Window window, IDocumentOperationService documentOperationService);

    /// <summary>
    /// Opens the similar-article pane and sends it <paramref name="text"/> once its page is ready;
    /// null sends nothing.
    /// </summary>
    void OpenSimilarArticleTaskPane(Window window, IDocumentOperationService documentOperationService, string? text);

    void OpenMellatiaSimilarDocumentTaskpane(Window window, IDocumentOperationService documentOperationService);

    void CloseMellatiaArticleSearchTaskPane(Window window);

    void CloseMellatiaSimilarDocumentTaskPane(Window window);

    void OpenDocumentHistoryTaskPane(Window window, IDocumentOperationService documentOperationService);

    void OpenDiffViewerTaskPane(Window window, IDocumentOperationService documentOperationService);

    void OpenHlinkTaskPane(Window window, HlinkPlugin hlinkPlugin, IDocumentOperationService documentOperationService);

    void OpenSharePointTaskPane(Window window, ISharePointIntegrationService sharePointService);

    void OpenEldaTaskPane(Window window);

    void OpenNotebookTaskPane(Window window, IElsaServerService server);

    void OpenD1LawTaskPane(Window window);

    void OpenPasswordListForm(Window window);

    void OpenTeamCommentTaskPane(Window window);

    void OpenBoxTaskPane(Window window);

    void OpenDiffViewerForm(Window window, IDocumentOperationService documentOperationService);

    void OpenSettingForm(Window window, IDocumentOperationService documentOperationService);

    void OpenBetaFeatureForm(Window window);

    /// <summary>
    /// Sends the stored diff-viewer settings again to every open diff viewer.
    /// </summary>
    void BroadcastDiffViewerSettings();

    void OpenMellatiaSaveTaskPane(int hwnd);

    void OpenUnusedDefinitionTaskPane(Window window, LintPlugin lintPlugin,
        IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin);

    void OpenAuthorChangerTaskPane(Window window, Document document);

    void CloseAuthorChangerTaskPane(Window window);

    void OpenDocumentSearchTaskPane(Window window, IDocumentOperationService documentOperationService,
        RgoService rgoService);

    void OpenSimilaritySearchTaskPane(Window window, IElsaServerService server, string? initialQuery);

    void OpenIndentTaskPane(Window window, IDocumentOperationService documentOperationService);

    void OpenReferenceOutlineTaskPane(Window window, IDocumentOperationService documentOperationService);

    /// <summary>
    /// Tells the pages of the window's panes that its document can be read again.
    /// </summary>
    void BroadcastDocumentValid(int hwnd);

    /// <summary>
    /// Tells the pages of the window's panes that its document cannot be read.
    /// </summary>
    void BroadcastDocumentInvalid(int hwnd);

    /// <summary>
    /// The open form of type <typeparamref name="T"/> of the window, or null.
    /// </summary>
    T? GetForm<T>(int hwnd) where T : BaseWebViewForm;

    /// <summary>
    /// The open task pane of type <typeparamref name="T"/> of the window, or null.
    /// </summary>
    T? GetTaskPane<T>(int hwnd) where T : BaseTaskPane;

    void OpenPassiveVoiceTaskPane(Window window, INorsadexLintService linter,
        VirtualDocumentService.VirtualDocumentService documentDataService,
        IDocumentOperationService documentOperationService);

    void OpenStyleProofreadingTaskPane(Window window, VirtualDocumentService.VirtualDocumentService documentDataService,
        IDocumentOperationService documentOperationService, ISelectionHistoryService selectionHistoryService);

    void OpenNumberingSequenceCheckTaskPane(Window window,
        VirtualDocumentService.VirtualDocumentService documentDataService,
        IDocumentOperationService documentOperationService, ISelectionHistoryService selectionHistoryService);

    /// <summary>
    /// A new Mellatia save form, not shown; null when the sign-in services it needs are missing.
    /// </summary>
    Forms.MellatiaSaveForm.MellatiaSaveForm? CreateMellatiaSaveForm();
}
