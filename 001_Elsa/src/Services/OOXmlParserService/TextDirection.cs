using Newtonsoft.Json;

namespace Elsa.Services.OOXmlParserService;

/// <summary>
/// 段落の本文方向を表す。OOXML の w:textDirection に対応し、
/// 末尾の "V" は縦組み用バリアントを表す。
/// </summary>
[JsonConverter(typeof(SnakeToCamelEnumConverter))]
public enum TextDirection
{
    /// <summary>
    /// Each V variant equals its base value plus four, for example TbRl 1 and TbRlV 5.
    /// </summary>
    LrTb = 0,
    TbRl = 1,
    TbLr = 2,
    BtLr = 3,
    LrTbV = 4,
    TbRlV = 5,
    TbLrV = 6,
    BtLrV = 7,
}
