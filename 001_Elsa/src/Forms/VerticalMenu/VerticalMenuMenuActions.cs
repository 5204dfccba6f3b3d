namespace Elsa.Forms.VerticalMenu;

/// <summary>
/// Action names VerticalMenuLiveWebViewManagerService hands to the target resolver, one per
/// forwarded call; the resolver logs them (prefixed "VerticalMenu.") when no live target is found.
/// Each value is the member's own name.
/// </summary>
internal static class VerticalMenuMenuActions
{
    /// <summary>
    /// Each value names one forwarded call. A missed target is logged as "VerticalMenu." plus the
    /// value, e.g. "VerticalMenu.CloseCheckForm".
    /// </summary>
    public const string CloseCheckForm = "CloseCheckForm";
    public const string CloseCommentForm = "CloseCommentForm";
    public const string CloseDefinitionForm = "CloseDefinitionForm";
    /// <summary>
    /// The Close... names spell "TaskPane", while the matching Open... names below spell
    /// "Taskpane". Log searches must use the exact casing of each value.
    /// </summary>
    public const string CloseMellatiaArticleSearchTaskPane = "CloseMellatiaArticleSearchTaskPane";
    public const string CloseMellatiaSimilarDocumentTaskPane = "CloseMellatiaSimilarDocumentTaskPane";
    public const string CloseOutlineForm = "CloseOutlineForm";
    public const string OpenAuthorChangerTaskPane = "OpenAuthorChangerTaskPane";
    public const string OpenBetaFeatureForm = "OpenBetaFeatureForm";
    public const string OpenBoxTaskPane = "OpenBoxTaskPane";
    public const string OpenCheckForm = "OpenCheckForm";
    public const string OpenCheckTaskPane = "OpenCheckTaskPane";
    public const string OpenCommentForm = "OpenCommentForm";
    public const string OpenCommentTaskPane = "OpenCommentTaskPane";
    public const string OpenD1LawTaskPane = "OpenD1LawTaskPane";
    public const string OpenDefinitionForm = "OpenDefinitionForm";
    public const string OpenDefinitionTaskPane = "OpenDefinitionTaskPane";
    public const string OpenDiffViewerFormFromChuen = "OpenDiffViewerFormFromChuen";
    public const string OpenDiffViewerTaskPane = "OpenDiffViewerTaskPane";
    public const string OpenDocumentHistoryTaskPane = "OpenDocumentHistoryTaskPane";
    public const string OpenDocumentSearchTaskPane = "OpenDocumentSearchTaskPane";
    public const string OpenEldaTaskPane = "OpenEldaTaskPane";
    public const string OpenHlinkTaskPane = "OpenHlinkTaskPane";
    public const string OpenIndentTaskPane = "OpenIndentTaskPane";
    public const string OpenLawNameCheckTaskPane = "OpenLawNameCheckTaskPane";
    /// <summary>
    /// The lowercase "p" is part of the value and appears in logs as written.
    /// </summary>
    public const string OpenMellatiaArticleSearchTaskpane = "OpenMellatiaArticleSearchTaskpane";
    public const string OpenMellatiaSimilarDocumentTaskpane = "OpenMellatiaSimilarDocumentTaskpane";
    public const string OpenMissedCorrectionTaskPane = "OpenMissedCorrectionTaskPane";
    public const string OpenNotationUnifyCheckTaskPane = "OpenNotationUnifyCheckTaskPane";
    public const string OpenNotebookTaskPane = "OpenNotebookTaskPane";
    public const string OpenNumberingSequenceCheckTaskPane = "OpenNumberingSequenceCheckTaskPane";
    public const string OpenOrthographicVariationTaskPane = "OpenOrthographicVariationTaskPane";
    public const string OpenOutlineForm = "OpenOutlineForm";
    public const string OpenPassiveVoiceTaskPane = "OpenPassiveVoiceTaskPane";
    public const string OpenPasswordListForm = "OpenPasswordListForm";
    public const string OpenReferenceOutlineTaskPane = "OpenReferenceOutlineTaskPane";
    public const string OpenSettingForm = "OpenSettingForm";
    public const string OpenSharePointTaskPane = "OpenSharePointTaskPane";
    public const string OpenSimilarArticleTaskPane = "OpenSimilarArticleTaskPane";
    public const string OpenSimilaritySearchTaskPane = "OpenSimilaritySearchTaskPane";
    public const string OpenStyleProofreadingTaskPane = "OpenStyleProofreadingTaskPane";
    public const string OpenTeamCommentTaskPane = "OpenTeamCommentTaskPane";
    public const string OpenUnlinkedNumberingAnchorsTaskPane = "OpenUnlinkedNumberingAnchorsTaskPane";
    public const string OpenUnusedDefinitionTaskPane = "OpenUnusedDefinitionTaskPane";
    public const string OpenYoujiyougoCheckTaskPane = "OpenYoujiyougoCheckTaskPane";
    /// <summary>
    /// The Zenlalio entries open dialog forms. The one exception is OpenZenlalioMacroMenuTaskPane,
    /// which opens the menu pane.
    /// </summary>
    public const string OpenZenlalioAgentForm = "OpenZenlalioAgentForm";
    public const string OpenZenlalioArticleNumberRepairForm = "OpenZenlalioArticleNumberRepairForm";
    public const string OpenZenlalioContractIndentForm = "OpenZenlalioContractIndentForm";
    public const string OpenZenlalioCorporateForm = "OpenZenlalioCorporateForm";
    public const string OpenZenlalioDateForm = "OpenZenlalioDateForm";
    public const string OpenZenlalioFinalizeForm = "OpenZenlalioFinalizeForm";
    public const string OpenZenlalioFormatForm = "OpenZenlalioFormatForm";
    public const string OpenZenlalioFullWidthForm = "OpenZenlalioFullWidthForm";
    public const string OpenZenlalioInterestForm = "OpenZenlalioInterestForm";
    public const string OpenZenlalioMacroMenuTaskPane = "OpenZenlalioMacroMenuTaskPane";
    public const string OpenZenlalioNaturalPersonForm = "OpenZenlalioNaturalPersonForm";
    public const string OpenZenlalioPostNumberingForm = "OpenZenlalioPostNumberingForm";
    public const string OpenZenlalioPropertyForm = "OpenZenlalioPropertyForm";
}
