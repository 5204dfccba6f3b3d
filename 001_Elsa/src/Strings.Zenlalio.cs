namespace Elsa;

/// <summary>
/// The help texts the Zenlalio macro screens show in their help popup
/// (Forms/ZenlalioMacroForm/ZenlalioHelpPopupForm), one for each help kind.
/// </summary>
internal static partial class Strings
{
    /// <summary>
    /// Unlike the menu titles, these help texts are Japanese. The digits and letters in them are
    /// full-width (１, ａ, Ｎ) to match the numbering they describe, so keep them full-width when
    /// editing.
    /// </summary>
    public const string ZenlalioHelpMacro =
        "マクロは選択位置または文書全体に作用します。1 回の実行は 1 回の「元に戻す」で取り消せます。";

    /// <summary>
    /// The seven forms listed here are ranks 1 to 7 in order, the same seven ranks that the
    /// ConfigureRank text sets up styles for.
    /// </summary>
    public const string ZenlalioHelpRank =
        "選択した段落の先頭にランクの番号（第１条、１、（１）、ア、（ア）、ａ、（ａ））を入れ、ランクのスタイルを当てます。上書きをオンにすると、既にある番号を置き換えます。";

    public const string ZenlalioHelpReindex =
        "指定した範囲の「第Ｎ条」を、見出しも参照もまとめて指定した数だけずらします。";

    public const string ZenlalioHelpContractClause =
        "選択した段落を条にします。段落の先頭に続きの番号で「第Ｎ条」を入れます。";

    public const string ZenlalioHelpContractClauseReverse =
        "選択した段落の「第Ｎ条」を外し、標準のスタイルに戻します。";

    public const string ZenlalioHelpDeleteLineBreaks =
        "選択範囲の中の段落記号と改行を削除し、行をつなげます。";

    public const string ZenlalioHelpDisableTrackFormatting =
        "変更履歴の記録中に、書式の変更を記録しないようにします。";

    public const string ZenlalioHelpConfigureRank =
        "ランク１～７のスタイルを作り、番号の幅に合わせたぶら下げインデントを設定します。";

    public const string ZenlalioHelpRepairNumberingRanks =
        "文書中のランクの番号を上から順に振り直し、ランクのスタイルを当て直します。";
}
