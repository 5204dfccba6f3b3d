namespace Elsa.Forms.StyleProofreadingForm;

/// <summary>
/// Strings of the style proofreading form: its page, the message types exchanged with it (each
/// the member's own name), the tracing names, the texts shown to the user and the document parts
/// and field codes the check reads.
/// </summary>
internal static class StrConst
{
    // The page, relative to the add-in's folder; with a debugger attached it is taken from
    // src/StyleProofreading in the source tree.
    public const string IndexPagePath = "StyleProofreadingForm/StyleProofreadingFormWeb/index.html";
    public const string src = "src";
    public const string StyleProofreading = "StyleProofreading";

    public const string StyleProofreadingForm_text校正設定 = "校正設定";
    public const string WebView_name_baseWebView = "baseWebView";

    // Message types, from and to the page.
    public const string read_settings = "read_settings";
    public const string check = "check";
    public const string import_settings = "import_settings";
    public const string fix = "fix";
    public const string fix_many = "fix_many";
    public const string select = "select";

    // Names under which the work is traced.
    public const string StyleProofreadingForm_InitializeAsync初期化処理 = "StyleProofreadingForm.InitializeAsync";
    public const string StyleProofreadingForm_Check校正処理 = "StyleProofreadingForm.Check";
    public const string StyleProofreadingForm_ImportSettings校正設定取込 = "StyleProofreadingForm.ImportSettings";

    // Errors sent to the page, and the undo record of a batch fix.
    public const string StyleProofreadingForm_文書設定の取り込みに失敗しました = "文書設定の取り込みに失敗しました";
    public const string StyleProofreadingForm_文章の校正に失敗しました = "文章の校正に失敗しました";
    public const string StyleProofreadingForm_修正候補を適用できませんでした = "修正候補を適用できませんでした";
    public const string StyleProofreadingForm_一部の修正候補を適用できませんでした = "一部の修正候補を適用できませんでした";
    public const string StyleProofreadingForm_校正一括修正 = "校正一括修正";

    // Parts of the document besides the body, as the target of a checked paragraph.
    public const string StyleProofreadingForm_fields = "fields";
    public const string Footnotes = "Footnotes";
    public const string Endnotes = "Endnotes";

    // Field codes whose result reads as normal text.
    public const string HYPERLINK = "HYPERLINK";
    public const string REF = "REF";
    public const string PAGEREF = "PAGEREF";
}
