namespace Elsa.Plugins.Hlink.Poskey;

/// <summary>
/// None is the zero value, so an unset usage reads as no reference.
/// </summary>
public enum PoskeyUsageType
{
    /// <summary>条文参照（省略を含む）に該当しない</summary>
    None,
    /// <summary>本則・節目次部 判定</summary>
    HenSyouSetsu,
    /// <summary>条・項・号３要素のアンカー 判定</summary>
    JouKouGou,
    /// <summary>攻略参照ファイルの本処理を用いないで計算するアンカー＿head系 判定</summary>
    HeadString
}
