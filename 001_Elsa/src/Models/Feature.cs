namespace Elsa.Models;

/// <summary>
/// 機能のリスト
/// </summary>
public enum Feature
{
    /// <summary>
    /// 校正支援。表記ゆれ検出、見落とし訂正検出機能、未使用定義検出。
    /// </summary>
    ProofingAssist,
    /// <summary>
    /// 表記ゆれ検出。ルール違反の表記をリアルタイムで表示。
    /// </summary>
    VariantDetect,
    /// <summary>
    /// 見落とし訂正検出。見落としの訂正にハイライトをオーバーレイ表示
    /// </summary>
    MissedChangeDetect,
    /// <summary>
    /// 定義検出。定義済み＋定義見通し語の検出。
    /// </summary>
    DefinedTerm,
    /// <summary>
    /// 用字用語チェック。用字用語の定義に従った表記のチェック。
    /// </summary>
    Youjiyougo,
    /// <summary>
    /// 表記統一。統一ルールに従って統一。
    /// </summary>
    NotationUnify,
    /// <summary>
    /// 参照条文候補表示。
    /// </summary>
    ReferenceArticle,
    /// <summary>
    /// コメントインライン化。
    /// </summary>
    InlineComment,
    /// <summary>
    /// クラウド文書充足度評価
    /// </summary>
    DocumentCompare,
    /// <summary>
    /// Word連携機能。
    /// </summary>
    WordAssist,
    /// <summary>
    /// OpenTelemetry有効化
    /// </summary>
    EnableOtel,
    /// <summary>
    /// Sentry有効化
    /// </summary>
    EnableSentry,
    /// <summary>
    /// 自動アップデート有効化
    /// </summary>
    EnableAutoUpdate,
    /// <summary>
    /// 条文HLink機能有効化
    /// </summary>
    Hlink,
    /// <summary>
    /// インデント自動調整
    /// </summary>
    IndentFormatter,
    /// <summary>
    /// 作成者を変更する
    /// </summary>
    AuthorChanger,
    /// <summary>
    /// ローカル文書検索
    /// </summary>
    LocalSearch,
    /// <summary>
    /// Outline機能
    /// </summary>
    Outline,
    /// <summary>
    /// SharePoint連携機能
    /// </summary>
    SharePointIntegration,
    /// <summary>
    /// Box連携機能
    /// </summary>
    BoxIntegration,
    /// <summary>
    /// 法律名チェック
    /// </summary>
    LawName,
}

/// <summary>
/// Youjiyougo, NotationUnify, InlineComment, DocumentCompare, Hlink and LawName match Feature
/// members by name. Lint and Numbering have no Feature member of the same name. Feature toggles
/// such as EnableOtel, EnableSentry and EnableAutoUpdate have no category here. Both enums are
/// plain, so appending members keeps the existing numeric values.
/// </summary>
public enum FeatureCategory
{
    Lint,
    Youjiyougo,
    NotationUnify,
    Numbering,
    InlineComment,
    DocumentCompare,
    Hlink,
    LawName,
}
