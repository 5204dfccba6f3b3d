namespace Elsa.Plugins.Hlink.Poskey;

/// <summary>
/// Kanji is first, so it is the zero value of this enum.
/// </summary>
public enum NumberFormat
{
    /// <summary>
    /// 漢数字
    /// </summary>
    Kanji,
    /// <summary>
    /// アラビア数字
    /// </summary>
    Arabic,
}
