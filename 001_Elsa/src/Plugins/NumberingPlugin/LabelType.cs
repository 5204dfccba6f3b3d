namespace Elsa.Plugins.NumberingPlugin;

/// <summary>
/// HankakuNum is first, so it is the zero value of this enum.
/// </summary>
public enum LabelType
{
    /// <summary>
    /// 半角数字
    /// </summary>
    HankakuNum,
    /// <summary>
    /// 全角数字
    /// </summary>
    ZenkakuNum,
    /// <summary>
    /// 漢字
    /// </summary>
    Kanji
}
