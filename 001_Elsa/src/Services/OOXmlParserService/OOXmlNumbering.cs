using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Elsa.Plugins.NumberingPlugin;

namespace Elsa.Services.OOXmlParserService;

/// <summary>
/// The list definitions of a document (numbering.xml, and the list numbering its paragraph styles
/// carry), and the counters that number its paragraphs in document order as Word does: each list
/// (w:num) counts on its own, and a level restarts when a higher level of its list moves on.
/// </summary>
internal sealed class OOXmlNumbering
{
    private static readonly XNamespace W = Strings.wordNamespace;

    private const string AiueoOrder = "アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワヲン";
    private const string IrohaOrder = "イロハニホヘトチリヌルヲワカヨタレソツネナラムウヰノオクヤマケフコエテアサキユメミシヱヒモセス";

    private readonly Dictionary<int, Level[]> _lists = new();
    private readonly Dictionary<string, (int? numId, int? ilvl, string? basedOn)> _styles = new();
    private readonly Dictionary<int, int?[]> _shown = new();
    private readonly Dictionary<int, int?[]> _accepted = new();

    public OOXmlNumbering(XElement? numbering, XElement? styles)
    {
        if (numbering != null)
        {
            var abstracts = numbering.Elements(W + "abstractNum")
                .GroupBy(a => Attr(a, "abstractNumId"))
                .ToDictionary(g => g.Key ?? string.Empty, g => g.First());
            foreach (var num in numbering.Elements(W + "num"))
            {
                if (!int.TryParse(Attr(num, "numId"), out var numId))
                {
                    continue;
                }

                abstracts.TryGetValue(Val(num.Element(W + "abstractNumId")) ?? string.Empty, out var abstractNum);
                var levels = new Level[9];
                for (var ilvl = 0; ilvl < levels.Length; ilvl++)
                {
                    var definition = abstractNum?.Elements(W + "lvl").FirstOrDefault(l => Attr(l, "ilvl") == ilvl.ToString());
                    var lvlOverride = num.Elements(W + "lvlOverride").FirstOrDefault(o => Attr(o, "ilvl") == ilvl.ToString());
                    // A level override may replace the whole level, or only its start number.
                    definition = lvlOverride?.Element(W + "lvl") ?? definition;
                    var start = int.TryParse(Val(lvlOverride?.Element(W + "startOverride")) ?? Val(definition?.Element(W + "start")), out var s) ? s : 1;
                    levels[ilvl] = new Level(
                        start,
                        Val(definition?.Element(W + "numFmt")) ?? "decimal",
                        Val(definition?.Element(W + "lvlText")) ?? string.Empty,
                        IsOn(definition?.Element(W + "isLgl")));
                }

                _lists[numId] = levels;
            }
        }

        foreach (var style in styles?.Elements(W + "style") ?? Enumerable.Empty<XElement>())
        {
            var numPr = style.Element(W + "pPr")?.Element(W + "numPr");
            _styles[Attr(style, "styleId") ?? string.Empty] = (
                int.TryParse(Val(numPr?.Element(W + "numId")), out var numId) ? numId : null,
                int.TryParse(Val(numPr?.Element(W + "ilvl")), out var ilvl) ? ilvl : null,
                Val(style.Element(W + "basedOn")));
        }
    }

    /// <summary>
    /// The paragraph's list and zero-based level: its own numPr, else its style's (through the
    /// styles it is based on). Null when it is not in a list (numId 0 takes it out).
    /// </summary>
    public (int numId, int ilvl)? ListOf(XElement paragraph)
    {
        var pPr = paragraph.Element(W + "pPr");
        var numPr = pPr?.Element(W + "numPr");
        int? numId = int.TryParse(Val(numPr?.Element(W + "numId")), out var n) ? n : null;
        int? ilvl = int.TryParse(Val(numPr?.Element(W + "ilvl")), out var l) ? l : null;

        var styleId = Val(pPr?.Element(W + "pStyle"));
        for (var depth = 0; styleId != null && depth < 16 && _styles.TryGetValue(styleId, out var style); depth++)
        {
            numId ??= style.numId;
            ilvl ??= style.ilvl;
            styleId = style.basedOn;
        }

        if (numId is null or 0 || !_lists.ContainsKey(numId.Value))
        {
            return null;
        }

        return (numId.Value, Math.Max(0, Math.Min(8, ilvl ?? 0)));
    }

    /// <summary>
    /// Counts the paragraph in its list and returns its label and value as shown, and once
    /// revisions are accepted (null then when it does not survive acceptance).
    /// </summary>
    public (string shown, int shownValue, string? accepted, int? acceptedValue) Count(int numId, int ilvl, bool survivesAcceptance)
    {
        var levels = _lists[numId];
        var shown = Advance(_shown, numId, ilvl, levels);
        var accepted = survivesAcceptance ? Advance(_accepted, numId, ilvl, levels) : null;
        return (
            Label(levels, ilvl, shown),
            shown[ilvl]!.Value,
            accepted != null ? Label(levels, ilvl, accepted) : null,
            accepted?[ilvl]);
    }

    private static int?[] Advance(Dictionary<int, int?[]> counters, int numId, int ilvl, Level[] levels)
    {
        if (!counters.TryGetValue(numId, out var values))
        {
            counters[numId] = values = new int?[levels.Length];
        }

        values[ilvl] = values[ilvl].HasValue ? values[ilvl] + 1 : levels[ilvl].Start;
        for (var deeper = ilvl + 1; deeper < values.Length; deeper++)
        {
            values[deeper] = null;
        }

        return values;
    }

    /// <summary>
    /// The level's text with %1 to %9 replaced by the numbers of levels 1 to 9, each in its own
    /// format (or in Arabic digits on a legal-style level): "第%1条" gives "第三条" for a
    /// japaneseCounting level 1 at 3.
    /// </summary>
    private static string Label(Level[] levels, int ilvl, int?[] values)
    {
        var level = levels[ilvl];
        if (level.Format == "bullet")
        {
            return level.Text;
        }

        var builder = new StringBuilder();
        for (var i = 0; i < level.Text.Length; i++)
        {
            var c = level.Text[i];
            if (c == '%' && i + 1 < level.Text.Length && level.Text[i + 1] >= '1' && level.Text[i + 1] <= '9')
            {
                var referenced = level.Text[++i] - '1';
                var value = values[referenced] ?? levels[referenced].Start;
                builder.Append(Format(value, level.IsLegal ? "decimal" : levels[referenced].Format));
                continue;
            }

            builder.Append(c);
        }

        return builder.ToString();
    }

    /// <summary>
    /// A number in one of Word's number formats (w:numFmt); unknown formats give Arabic digits.
    /// </summary>
    internal static string Format(int value, string format)
    {
        switch (format)
        {
            case "none":
                return string.Empty;
            case "decimalZero":
                return value.ToString("00");
            case "decimalFullWidth":
            case "decimalFullWidth2":
                return NumberConverter.ConvertToZenkaku(value);
            case "decimalEnclosedCircle":
                return value >= 1 && value <= 20 ? ((char)('①' + value - 1)).ToString() : value.ToString();
            case "lowerLetter":
            case "upperLetter":
                if (value < 1)
                {
                    return value.ToString();
                }

                // a to z, then aa to zz, and so on, as Word writes letters past z.
                var letter = (char)((format == "lowerLetter" ? 'a' : 'A') + ((value - 1) % 26));
                return new string(letter, ((value - 1) / 26) + 1);
            case "lowerRoman":
                return ToRoman(value).ToLowerInvariant();
            case "upperRoman":
                return ToRoman(value);
            case "aiueoFullWidth":
                return Kana(AiueoOrder, value);
            case "irohaFullWidth":
                return Kana(IrohaOrder, value);
            case "aiueo":
                return HalfWidth(Kana(AiueoOrder, value));
            case "iroha":
                return HalfWidth(Kana(IrohaOrder, value));
            case "japaneseCounting":
                return NumberConverter.ConvertToKanji(value);
            case "ideographDigital":
                return string.Concat(value.ToString().Select(d => "〇一二三四五六七八九"[d - '0']));
            default:
                return value.ToString();
        }
    }

    private static string Kana(string order, int value) =>
        value >= 1 ? order[(value - 1) % order.Length].ToString() : value.ToString();

    /// <summary>
    /// Half-width katakana, as the aiueo and iroha formats write them.
    /// </summary>
    private static string HalfWidth(string kana)
    {
        const string full = "アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワヲン";
        const string half = "ｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜｦﾝ";
        var index = full.IndexOf(kana[0]);
        return index >= 0 ? half[index].ToString() : kana;
    }

    private static string ToRoman(int value)
    {
        if (value < 1 || value > 3999)
        {
            return value.ToString();
        }

        var builder = new StringBuilder();
        foreach (var (amount, numeral) in new[] { (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"), (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I") })
        {
            for (; value >= amount; value -= amount)
            {
                builder.Append(numeral);
            }
        }

        return builder.ToString();
    }

    private static string? Attr(XElement element, string name) => element.Attribute(W + name)?.Value;

    private static string? Val(XElement? element) => element?.Attribute(W + "val")?.Value;

    /// <summary>
    /// An on/off property (w:isLgl, w:vanish): on when present, unless its val says otherwise.
    /// </summary>
    internal static bool IsOn(XElement? element)
    {
        if (element == null)
        {
            return false;
        }

        var value = Val(element);
        return value is null or "1" or "true" or "on";
    }

    private readonly struct Level(int start, string format, string text, bool isLegal)
    {
        public int Start { get; } = start;

        public string Format { get; } = format;

        public string Text { get; } = text;

        public bool IsLegal { get; } = isLegal;
    }
}
