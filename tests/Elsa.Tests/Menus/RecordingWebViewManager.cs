using System;
using System.Collections.Generic;
using Elsa.Forms.BaseTaskPane;
using Elsa.Services;
using Elsa.Services.WebViewManager;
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

namespace Elsa.Tests.Menus;

/// <summary>
/// A web view manager that records which pane a menu asked it to open, and with what; the menu
/// tests call no other member.
/// </summary>
internal sealed class RecordingWebViewManager : IWebViewManagerService
{
    /// <summary>
    /// One entry per recorded open, in call order. Method is the interface member's name; Arguments
    /// holds its parameters in declared order, so a test can check both which pane the menu opened
    /// and what it passed.
    /// </summary>
    public List<(string Method, object?[] Arguments)> Calls { get; } = new();

    /// <summary>
    /// Members no menu test should reach throw NotImplementedException. A menu that opens an
    /// unexpected pane or form then fails the test instead of passing silently.
    /// </summary>
    public void UpdateFormSettings(FormSettings formSettings) => throw new NotImplementedException();
    public void OpenDefinitionForm(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    /// <summary>
    /// The four-argument opens record the window, lint plugin, document operation service and
    /// numbering plugin in that order, so index 0 is always the window.
    /// </summary>
    public void OpenOrthographicVariationTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => Calls.Add((nameof(OpenOrthographicVariationTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin }));
    public void OpenMissedCorrectionTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => Calls.Add((nameof(OpenMissedCorrectionTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin }));
    public void OpenUnlinkedNumberingAnchorsTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => Calls.Add((nameof(OpenUnlinkedNumberingAnchorsTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin }));
    public void OpenDefinitionTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => Calls.Add((nameof(OpenDefinitionTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin }));
    /// <summary>
    /// Closing members throw as well, so a menu that closes a form during a test fails it.
    /// </summary>
    public void CloseDefinitionForm(Window window) => throw new NotImplementedException();
    public void OpenCheckForm(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin) => throw new NotImplementedException();
    /// <summary>
    /// The optional plugins are recorded even when omitted, so this entry always holds seven
    /// arguments; the last three are null when the menu passed none. A test can therefore tell a
    /// default from a supplied plugin.
    /// </summary>
    public void OpenCheckTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin, YoujiyougoPlugin? youjiyougoPlugin = null, NotationUnifyPlugin? notationUnifyPlugin = null, LawNamePlugin? lawNamePlugin = null)
        => Calls.Add((nameof(OpenCheckTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin, youjiyougoPlugin, notationUnifyPlugin, lawNamePlugin }));
    /// <summary>
    /// Each single-check pane records its own plugin as the fifth argument, after the four the
    /// check panes share.
    /// </summary>
    public void OpenYoujiyougoCheckTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin, YoujiyougoPlugin youjiyougoPlugin)
        => Calls.Add((nameof(OpenYoujiyougoCheckTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin, youjiyougoPlugin }));
    public void OpenNotationUnifyCheckTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin, NotationUnifyPlugin notationUnifyPlugin)
        => Calls.Add((nameof(OpenNotationUnifyCheckTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin, notationUnifyPlugin }));
    public void OpenLawNameCheckTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin, LawNamePlugin lawNamePlugin)
        => Calls.Add((nameof(OpenLawNameCheckTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin, lawNamePlugin }));
    public void CloseCheckForm(Window window) => throw new NotImplementedException();
    public void OpenCommentForm(Window window, CommentPlugin commentPlugin, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenCommentTaskPane(Window window, CommentPlugin commentPlugin, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void CloseCommentForm(Window window) => throw new NotImplementedException();
    public void OpenOutlineForm(Window window, NumberingPlugin numberingPlugin, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenZenlalioFormatForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioDateForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioFullWidthForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioNaturalPersonForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioCorporateForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioAgentForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioPropertyForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioInterestForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioPostNumberingForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioContractIndentForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioFinalizeForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioArticleNumberRepairForm(Window window) => throw new NotImplementedException();
    public void OpenZenlalioMacroMenuTaskPane(Window window) => throw new NotImplementedException();
    public void CloseOutlineForm(Window window) => throw new NotImplementedException();
    /// <summary>
    /// Bulk closing and shutdown throw too; any such call from a menu fails the test.
    /// </summary>
    public void CloseAllForms(Window? window = null) => throw new NotImplementedException();
    public void CloseAllForShutdown() => throw new NotImplementedException();
    public void CloseTaskPanesForWindow(int hwnd) => throw new NotImplementedException();
    public void CloseFormsForWindow(int hwnd) => throw new NotImplementedException();
    /// <summary>
    /// Queries throw rather than return false or null, so no test can pass on a made-up answer.
    /// </summary>
    public bool IsFormOpen<T>(int hwnd) where T : BaseWebViewForm => throw new NotImplementedException();
    public void OpenMellatiaArticleSearchTaskpane(Window window, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenSimilarArticleTaskPane(Window window, IDocumentOperationService documentOperationService, string? text) => throw new NotImplementedException();
    public void OpenMellatiaSimilarDocumentTaskpane(Window window, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void CloseMellatiaArticleSearchTaskPane(Window window) => throw new NotImplementedException();
    public void CloseMellatiaSimilarDocumentTaskPane(Window window) => throw new NotImplementedException();
    public void OpenDocumentHistoryTaskPane(Window window, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenDiffViewerTaskPane(Window window, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenHlinkTaskPane(Window window, HlinkPlugin hlinkPlugin, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenSharePointTaskPane(Window window, ISharePointIntegrationService sharePointService) => throw new NotImplementedException();
    public void OpenEldaTaskPane(Window window) => throw new NotImplementedException();
    public void OpenNotebookTaskPane(Window window, IElsaServerService server) => throw new NotImplementedException();
    public void OpenD1LawTaskPane(Window window) => throw new NotImplementedException();
    public void OpenPasswordListForm(Window window) => throw new NotImplementedException();
    public void OpenTeamCommentTaskPane(Window window) => throw new NotImplementedException();
    public void OpenBoxTaskPane(Window window) => throw new NotImplementedException();
    public void OpenDiffViewerForm(Window window, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenSettingForm(Window window, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenBetaFeatureForm(Window window) => throw new NotImplementedException();
    public void BroadcastDiffViewerSettings() => throw new NotImplementedException();
    public void OpenMellatiaSaveTaskPane(int hwnd) => throw new NotImplementedException();
    /// <summary>
    /// Recorded with the same four arguments, in the same order, as the other four-argument panes.
    /// </summary>
    public void OpenUnusedDefinitionTaskPane(Window window, LintPlugin lintPlugin, IDocumentOperationService documentOperationService, NumberingPlugin numberingPlugin)
        => Calls.Add((nameof(OpenUnusedDefinitionTaskPane), new object?[] { window, lintPlugin, documentOperationService, numberingPlugin }));
    public void OpenAuthorChangerTaskPane(Window window, Document document) => throw new NotImplementedException();
    public void CloseAuthorChangerTaskPane(Window window) => throw new NotImplementedException();
    public void OpenDocumentSearchTaskPane(Window window, IDocumentOperationService documentOperationService, RgoService rgoService) => throw new NotImplementedException();
    public void OpenSimilaritySearchTaskPane(Window window, IElsaServerService server, string? initialQuery) => throw new NotImplementedException();
    public void OpenIndentTaskPane(Window window, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenReferenceOutlineTaskPane(Window window, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void BroadcastDocumentValid(int hwnd) => throw new NotImplementedException();
    public void BroadcastDocumentInvalid(int hwnd) => throw new NotImplementedException();
    /// <summary>
    /// Lookups throw instead of returning null, so a caller that tolerates a missing form or pane
    /// still fails here.
    /// </summary>
    public T? GetForm<T>(int hwnd) where T : BaseWebViewForm => throw new NotImplementedException();
    public T? GetTaskPane<T>(int hwnd) where T : BaseTaskPane => throw new NotImplementedException();
    public void OpenPassiveVoiceTaskPane(Window window, INorsadexLintService linter, Elsa.Services.VirtualDocumentService.VirtualDocumentService documentDataService, IDocumentOperationService documentOperationService) => throw new NotImplementedException();
    public void OpenStyleProofreadingTaskPane(Window window, Elsa.Services.VirtualDocumentService.VirtualDocumentService documentDataService, IDocumentOperationService documentOperationService, ISelectionHistoryService selectionHistoryService) => throw new NotImplementedException();
    public void OpenNumberingSequenceCheckTaskPane(Window window, Elsa.Services.VirtualDocumentService.VirtualDocumentService documentDataService, IDocumentOperationService documentOperationService, ISelectionHistoryService selectionHistoryService) => throw new NotImplementedException();
    /// <summary>
    /// Throws rather than returning null, for the same reason as the lookups above.
    /// </summary>
    public Elsa.Forms.MellatiaSaveForm.MellatiaSaveForm? CreateMellatiaSaveForm() => throw new NotImplementedException();
}
