namespace Elsa.Plugins.Hlink;

/// <summary>
/// Unknown is the zero value, so an unclassified paragraph defaults to it.
/// </summary>
public enum ParagraphKind
{
    /// <summary>判定対象外（旧ロジックで Unknown に対応）。</summary>
    Unknown,
    /// <summary>条見出しではない通常段落（旧ロジックで Text に対応）。</summary>
    Text,
    /// <summary> 条見出しを含むセル in テーブル（旧ロジックで CellGroup に対応）。</summary>
    CellGroup
}
