using System;
using System.Text.RegularExpressions;
using Elsa.Models;

namespace Elsa.Services.OOXmlParserService;

/// <summary>
/// A numbering label recognised at the start of a paragraph: its kind, its number and, for the
/// article, paragraph and item numbers of a statute (条, 項, 号), its level.
/// </summary>
public struct NumberingDetection
{
    private const string Digits = "[0-9０-９]+";
    private const string Kanji = "[〇一二三四五六七八九十百千]+";
    private const string Open = "[(（]";
    private const string Close = "[)）]";
    private const string LowerRoman = "(?:[ivx]+|[ivxlcdm]{2,})";
    private const string UpperRoman = "(?:[IVX]+|[IVXLCDM]{2,})";
    private const string Kana = "[ア-ン]";

    /// <summary>
    /// The text that ends a bare label: a space (half or full width), a period or the end.
    /// </summary>
    private const string BareEnd = "(?=[ 　.．、\t]|$)";

    /// <summary>
    /// The katakana in the order of the gojūon (アイウエオ) and of the iroha (イロハ).
    /// </summary>
    private const string AiueoOrder = "アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワヲン";
    private const string IrohaOrder = "イロハニホヘトチリヌルヲワカヨタレソツネナラムウヰノオクヤマケフコエテアサキユメミシヱヒモセス";

    /// <summary>
    /// The patterns, most specific first. Group 1 is the number; group 2, when present, is the
    /// branch ("の2").
    /// </summary>
    private static readonly (NumberingType Type, Regex Pattern)[] Patterns =
    {
        (NumberingType.JouKanjiBranch, Label("第(" + Kanji + ")条((?:の" + Kanji + ")+)")),
        (NumberingType.JouBranch, Label("第(" + Digits + ")条((?:の" + Digits + ")+)")),
        (NumberingType.JouKanji, Label("第(" + Kanji + ")条")),
        (NumberingType.Jou, Label("第(" + Digits + ")条")),
        (NumberingType.ShouKanji, Label("第(" + Kanji + ")章")),
        (NumberingType.Shou, Label("第(" + Digits + ")章")),
        (NumberingType.SetuKanji, Label("第(" + Kanji + ")節")),
        (NumberingType.Setu, Label("第(" + Digits + ")節")),
        (NumberingType.KouKanji, Label("第(" + Kanji + ")款")),
        (NumberingType.Kou, Label("第(" + Digits + ")款")),
        (NumberingType.MokuKanji, Label("第(" + Kanji + ")目")),
        (NumberingType.Moku, Label("第(" + Digits + ")目")),
        (NumberingType.JouKanjiNoSuffix, Label("第(" + Kanji + ")" + BareEnd)),
        (NumberingType.JouNoSuffix, Label("第(" + Digits + ")" + BareEnd)),
        (NumberingType.EnglishArticleDecimal, Label("Article (" + Digits + ")")),
        (NumberingType.EnglishArticleRoman, Label("Article (" + UpperRoman + ")\\b")),
        (NumberingType.EnglishChapterDecimal, Label("Chapter (" + Digits + ")")),
        (NumberingType.EnglishChapterRoman, Label("Chapter (" + UpperRoman + ")\\b")),
        (NumberingType.EnglishSectionDecimal, Label("Section (" + Digits + ")")),
        (NumberingType.EnglishSectionRoman, Label("Section (" + UpperRoman + ")\\b")),
        (NumberingType.CircledNumber, Label("([①-⑳])")),
        (NumberingType.ParenDecimal, Label(Open + "(" + Digits + ")" + Close)),
        (NumberingType.ParenLowerRoman, Label(Open + "(" + LowerRoman + ")" + Close)),
        (NumberingType.ParenUpperRoman, Label(Open + "(" + UpperRoman + ")" + Close)),
        (NumberingType.ParenRepeatedLowerLetter, Label(Open + "(([a-z])\\2*)" + Close)),
        (NumberingType.ParenRepeatedUpperLetter, Label(Open + "(([A-Z])\\2*)" + Close)),
        (NumberingType.ParenAiueo, Label(Open + "(" + Kana + ")" + Close)),
        (NumberingType.ParenDecimalTrailing, Label("(" + Digits + ")" + Close)),
        (NumberingType.ParenLowerRomanTrailing, Label("(" + LowerRoman + ")" + Close)),
        (NumberingType.ParenUpperRomanTrailing, Label("(" + UpperRoman + ")" + Close)),
        (NumberingType.ParenLowerLetterTrailing, Label("([a-z])" + Close)),
        (NumberingType.ParenUpperLetterTrailing, Label("([A-Z])" + Close)),
        (NumberingType.ParenAiueoTrailing, Label("(" + Kana + ")" + Close)),
        (NumberingType.ParagraphDecimal, Label("(" + Digits + ")(?:[.．]|" + BareEnd + ")")),
        (NumberingType.JapaneseKanjiNumber, Label("(" + Kanji + ")" + BareEnd)),
        (NumberingType.BareLowerRoman, Label("(" + LowerRoman + ")" + BareEnd)),
        (NumberingType.BareUpperRoman, Label("(" + UpperRoman + ")" + BareEnd)),
        (NumberingType.BareLowerLetter, Label("([a-z])" + BareEnd)),
        (NumberingType.BareUpperLetter, Label("([A-Z])" + BareEnd)),
        (NumberingType.BareAiueo, Label("(" + Kana + ")" + BareEnd)),
    };

    public NumberingType Type { get; set; }

    /// <summary>
    /// 条 for the article numbers, 項 for a paragraph number ("２"), 号 for an item number ("一");
    /// null for the other kinds.
    /// </summary>
    public NumberingLevel? Level { get; set; }

    /// <summary>
    /// The label's number (第十二条 gives 12, (ウ) gives 3), null when it has none.
    /// </summary>
    public int? Number { get; set; }

    /// <summary>
    /// The label as written.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Recognises the label at the start of text. A list-numbered paragraph (listLevel set) whose
    /// label is none of the known kinds counts as ParagraphLevel1 to ParagraphLevel7 by its level.
    /// Null when nothing is recognised.
    /// </summary>
    public static NumberingDetection? Detect(string? text, int? listLevel)
    {
        text = text?.TrimStart(' ', '　', '\t') ?? string.Empty;
        foreach (var (kind, pattern) in Patterns)
        {
            var match = pattern.Match(text);
            if (!match.Success)
            {
                continue;
            }

            var type = kind;
            var value = match.Groups[1].Value;
            // Kana is read in the order its first letters suggest: イ, ロ, ハ are the iroha, ア, ウ, エ the gojūon.
            if (type is NumberingType.ParenAiueo or NumberingType.ParenAiueoTrailing or NumberingType.BareAiueo
                && IrohaOrder.IndexOf(value[0]) < AiueoOrder.IndexOf(value[0]))
            {
                type = type switch
                {
                    NumberingType.ParenAiueo => NumberingType.ParenIroha,
                    NumberingType.ParenAiueoTrailing => NumberingType.ParenIrohaTrailing,
                    _ => NumberingType.BareIroha,
                };
            }

            return new NumberingDetection
            {
                Type = type,
                Level = LevelOf(type),
                Number = ParseNumber(type, value),
                Text = match.Value,
            };
        }

        if (listLevel.HasValue)
        {
            return new NumberingDetection
            {
                Type = NumberingType.ParagraphLevel1 + Math.Max(0, Math.Min(6, listLevel.Value)),
                Text = text,
            };
        }

        return null;
    }

    private static Regex Label(string pattern) => new("^" + pattern, RegexOptions.CultureInvariant);

    private static NumberingLevel? LevelOf(NumberingType type)
    {
        switch (type)
        {
            case NumberingType.Jou:
            case NumberingType.JouBranch:
            case NumberingType.JouKanji:
            case NumberingType.JouKanjiBranch:
            case NumberingType.JouNoSuffix:
            case NumberingType.JouKanjiNoSuffix:
                return NumberingLevel.Jou;
            case NumberingType.ParagraphDecimal:
                return NumberingLevel.Kou;
            case NumberingType.JapaneseKanjiNumber:
                return NumberingLevel.Gou;
            default:
                return null;
        }
    }

    private static int? ParseNumber(NumberingType type, string value)
    {
        switch (type)
        {
            case NumberingType.CircledNumber:
                return value[0] - '①' + 1;
            case NumberingType.ParenAiueo:
            case NumberingType.ParenAiueoTrailing:
            case NumberingType.BareAiueo:
                return AiueoOrder.IndexOf(value[0]) + 1;
            case NumberingType.ParenIroha:
            case NumberingType.ParenIrohaTrailing:
            case NumberingType.BareIroha:
                return IrohaOrder.IndexOf(value[0]) + 1;
            case NumberingType.ParenRepeatedLowerLetter:
            case NumberingType.ParenRepeatedUpperLetter:
            case NumberingType.ParenLowerLetterTrailing:
            case NumberingType.ParenUpperLetterTrailing:
            case NumberingType.BareLowerLetter:
            case NumberingType.BareUpperLetter:
                // a to z are 1 to 26; a letter written twice counts on from there (aa is 27).
                return ((value.Length - 1) * 26) + (char.ToLowerInvariant(value[0]) - 'a') + 1;
            case NumberingType.ParenLowerRoman:
            case NumberingType.ParenUpperRoman:
            case NumberingType.ParenLowerRomanTrailing:
            case NumberingType.ParenUpperRomanTrailing:
            case NumberingType.BareLowerRoman:
            case NumberingType.BareUpperRoman:
            case NumberingType.EnglishArticleRoman:
            case NumberingType.EnglishChapterRoman:
            case NumberingType.EnglishSectionRoman:
                return ParseRoman(value);
            default:
                return value.Length > 0 && value[0] >= '0' && value[0] <= '9' || value.Length > 0 && value[0] >= '０' && value[0] <= '９'
                    ? ParseDigits(value)
                    : ParseKanji(value);
        }
    }

    private static int? ParseDigits(string value)
    {
        var number = 0;
        foreach (var c in value)
        {
            var digit = c >= '０' && c <= '９' ? c - '０' : c - '0';
            if (digit < 0 || digit > 9 || number > (int.MaxValue - digit) / 10)
            {
                return null;
            }

            number = (number * 10) + digit;
        }

        return number;
    }

    /// <summary>
    /// Kanji numerals with units (二十三, 百五) or written digit by digit (二〇).
    /// </summary>
    internal static int? ParseKanji(string value)
    {
        const string digits = "〇一二三四五六七八九";
        int total = 0, current = 0;
        var hasUnit = false;
        foreach (var c in value)
        {
            var digit = digits.IndexOf(c);
            if (digit >= 0)
            {
                current = hasUnit ? digit : (current * 10) + digit;
                hasUnit = false;

                continue;
            }

            var unit = c switch { '十' => 10, '百' => 100, '千' => 1000, _ => 0 };
            if (unit == 0)
            {
                return null;
            }

            total += (current == 0 ? 1 : current) * unit;
            current = 0;
            hasUnit = true;
        }

        return total + current;
    }

    private static int? ParseRoman(string value)
    {
        var total = 0;
        for (var i = 0; i < value.Length; i++)
        {
            var current = RomanValue(value[i]);
            var next = i + 1 < value.Length ? RomanValue(value[i + 1]) : 0;
            total += current < next ? -current : current;
        }

        return total;
    }

    private static int RomanValue(char c) => char.ToUpperInvariant(c) switch
    {
        'I' => 1,
        'V' => 5,
        'X' => 10,
        'L' => 50,
        'C' => 100,
        'D' => 500,
        'M' => 1000,
        _ => 0,
    };
}
