using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// Ranks: the levels of a contract's typed numbering, each written as a mark at the start of its
/// paragraph and followed by a full-width blank: 1 第１条, 2 １, 3 （１）, 4 ア, 5 （ア）, 6 ａ,
/// 7 （ａ）. With the three-character setting the bracketed ranks take full-width brackets (three
/// characters wide); without it half-width ones, (1), (ア), (a). Each rank has a paragraph style
/// ランクN whose hanging indent is as wide as its mark.
/// </summary>
public sealed partial class ZenlalioMacroService
{
    private const int RankCount = 7;
    private const string MinchoFont = "ＭＳ 明朝";
    private const string GothicFont = "ＭＳ ゴシック";
    private const string WesternFont = "Century";
    private const string Katakana = "アイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワ";

    /// <summary>
    /// Mark patterns by rank. An unbracketed number or letter counts as a mark only when a blank
    /// follows it.
    /// </summary>
    private static readonly (int Rank, Regex Pattern)[] RankPatterns =
    {
        (1, new Regex("^第[0-9０-９]+条")),
        (3, new Regex("^[（(][0-9０-９]+[）)]")),
        (5, new Regex($"^[（(][{Katakana}][）)]")),
        (7, new Regex("^[（(][a-zａ-ｚ][）)]")),
        (2, new Regex("^[0-9０-９]+(?=[ 　])")),
        (4, new Regex($"^[{Katakana}](?=[ 　])")),
        (6, new Regex("^[a-zａ-ｚ](?=[ 　])")),
    };

    /// <summary>
    /// Defines the rank styles ランク1 to ランク7 for the chosen mark width, and gives each
    /// paragraph with a rank mark its rank's style.
    /// </summary>
    public void ConfigureNumberingRanks(Application application, bool useThreeCharRank)
    {
        Edit(application, "ランク設定", document =>
        {
            ConfigureRankStyles(document, useThreeCharRank);
            foreach (var range in ParagraphRanges(document.Paragraphs))
            {
                if (ReadRankMark(range.Text) is { } mark)
                {
                    SetStyle(range, RankStyleName(mark.Rank));
                }
            }
        });
    }

    /// <summary>
    /// Gives each selected paragraph the mark of the rank, numbered on from the marks of that rank
    /// above it (since the last mark of a higher rank), and the rank's style. A paragraph that has a
    /// mark already keeps it unless <paramref name="rewrite"/>, which puts the new mark in its
    /// place. A rank outside 1 to 7 throws.
    /// </summary>
    public void ApplyRankInput(Application application, int rank, bool rewrite, bool useThreeCharRank)
    {
        if (rank < 1 || rank > RankCount)
        {
            throw new ArgumentOutOfRangeException(nameof(rank), rank, "ランクは 1 から 7 で指定してください。");
        }

        Edit(application, "ランク入力", document =>
        {
            ConfigureRankStyles(document, useThreeCharRank);
            WalkSelectedRanks(application, document, (range, mark, counters) =>
            {
                if (mark != null && !rewrite)
                {
                    return mark.Value.Rank;
                }

                PutMark(document, range, mark, RankMark(rank, counters[rank] + 1, useThreeCharRank));
                SetStyle(range, RankStyleName(rank));
                return rank;
            });
        });
    }

    /// <summary>
    /// Renumbers every rank mark of the document in order (each rank counting again after a mark
    /// of a higher rank), writes it in the chosen width and gives its paragraph the rank's style.
    /// </summary>
    public void RepairNumberingRanks(Application application, bool useThreeCharRank)
    {
        Edit(application, "ランク修復", document =>
        {
            ConfigureRankStyles(document, useThreeCharRank);
            var counters = new int[RankCount + 1];
            foreach (var range in ParagraphRanges(document.Paragraphs))
            {
                if (ReadRankMark(range.Text) is not { } mark)
                {
                    continue;
                }

                Count(counters, mark.Rank);
                var text = RankMark(mark.Rank, counters[mark.Rank], useThreeCharRank);
                if (text != mark.Text)
                {
                    document.Range(range.Start, range.Start + mark.Text.Length).Text = text;
                }

                SetStyle(range, RankStyleName(mark.Rank));
            }
        });
    }

    /// <summary>
    /// Makes each selected paragraph an article: a paragraph without the article mark gets 第N条
    /// (numbered on from the articles above, in place of another rank's mark) and the style
    /// ランク1. <paramref name="reverse"/> undoes it: the article mark of each selected paragraph
    /// goes, and the paragraph returns to Normal.
    /// </summary>
    public void ApplyContractClauseInput(Application application, bool reverse)
    {
        Edit(application, "契約条項入力", document =>
        {
            ConfigureRankStyle(document, 1, false);
            WalkSelectedRanks(application, document, (range, mark, counters) =>
            {
                if (!reverse && mark?.Rank != 1)
                {
                    PutMark(document, range, mark, RankMark(1, counters[1] + 1, false));
                    SetStyle(range, RankStyleName(1));
                    return 1;
                }

                if (reverse && mark?.Rank == 1)
                {
                    document.Range(range.Start, range.Start + mark.Value.Length).Text = string.Empty;
                    SetStyle(range, WdBuiltinStyle.wdStyleNormal);
                    return null;
                }

                return mark?.Rank;
            });
        });
    }

    /// <summary>
    /// Goes through the paragraphs in order, counting rank marks; each paragraph the selection
    /// touches goes to <paramref name="visit"/> with its mark and the counts so far, and returns the
    /// rank it has afterwards.
    /// </summary>
    private static void WalkSelectedRanks(Application application, Document document, Func<Range, (int Rank, string Text, int Length)?, int[], int?> visit)
    {
        var selection = application.Selection;
        int selectionStart = selection.Start, selectionEnd = selection.End;
        var counters = new int[RankCount + 1];
        foreach (var range in ParagraphRanges(document.Paragraphs))
        {
            var selected = selectionStart == selectionEnd
                ? range.Start <= selectionStart && selectionStart < range.End
                : range.Start < selectionEnd && selectionStart < range.End;
            var mark = ReadRankMark(range.Text);
            var rank = selected ? visit(range, mark, counters) : mark?.Rank;
            if (rank is { } counted)
            {
                Count(counters, counted);
            }
        }
    }

    private static void Count(int[] counters, int rank)
    {
        counters[rank]++;
        for (var deeper = rank + 1; deeper <= RankCount; deeper++)
        {
            counters[deeper] = 0;
        }
    }

    /// <summary>
    /// Writes the mark and a full-width blank at the paragraph's start, in place of the mark (and
    /// its blank) it had.
    /// </summary>
    private static void PutMark(Document document, Range paragraph, (int Rank, string Text, int Length)? old, string mark)
    {
        var start = paragraph.Start;
        document.Range(start, start + (old?.Length ?? 0)).Text = mark + "　";
    }

    /// <summary>
    /// The rank mark a paragraph starts with: its rank, its text, and its length with the blank
    /// after it; null when it has none.
    /// </summary>
    private static (int Rank, string Text, int Length)? ReadRankMark(string? paragraph)
    {
        foreach (var (rank, pattern) in RankPatterns)
        {
            var match = pattern.Match(paragraph ?? string.Empty);
            if (match.Success)
            {
                var blank = paragraph!.Length > match.Length && (paragraph[match.Length] == ' ' || paragraph[match.Length] == '　') ? 1 : 0;
                return (rank, match.Value, match.Length + blank);
            }
        }

        return null;
    }

    private static string RankMark(int rank, int number, bool threeChar)
    {
        var digits = WideDigits(number.ToString(System.Globalization.CultureInfo.InvariantCulture));
        var kana = Katakana[(number - 1) % Katakana.Length].ToString();
        var latin = ((char)('a' + (number - 1) % 26)).ToString();
        return rank switch
        {
            1 => $"第{digits}条",
            2 => digits,
            3 => threeChar ? $"（{digits}）" : $"({number})",
            4 => kana,
            5 => threeChar ? $"（{kana}）" : $"({kana})",
            6 => ToWide(latin),
            _ => threeChar ? $"（{ToWide(latin)}）" : $"({latin})",
        };
    }

    private static string RankStyleName(int rank) => $"ランク{rank}";

    /// <summary>
    /// A rank's indents in characters: articles start at the margin; a rank's mark starts one
    /// character in from the one above it and hangs before its text, which begins after the mark
    /// (half-width characters count half, rounded up) and a blank.
    /// </summary>
    private static (float Left, float FirstLine) RankLayout(int rank, string mark)
    {
        if (rank == 1)
        {
            return (0, 0);
        }

        var width = (float)Math.Ceiling(mark.Sum(c => c < 0x7F || (c >= 0xFF61 && c <= 0xFF9F) ? 0.5 : 1.0));
        return (rank - 2 + width + 1, -(width + 1));
    }

    private static void ConfigureRankStyles(Document document, bool threeChar)
    {
        for (var rank = 1; rank <= RankCount; rank++)
        {
            ConfigureRankStyle(document, rank, threeChar);
        }
    }

    private static void ConfigureRankStyle(Document document, int rank, bool threeChar)
    {
        var layout = RankLayout(rank, RankMark(rank, 1, threeChar));
        var format = EnsureStyle(document, RankStyleName(rank)).ParagraphFormat;
        format.CharacterUnitLeftIndent = layout.Left;
        format.CharacterUnitFirstLineIndent = layout.FirstLine;
    }

    /// <summary>
    /// The document's paragraph style of that name, added when it has none.
    /// </summary>
    private static Style EnsureStyle(Document document, string name)
    {
        try
        {
            return document.Styles[name];
        }
        catch (COMException)
        {
            return document.Styles.Add(name, WdStyleType.wdStyleTypeParagraph);
        }
    }

    private static void SetStyle(Range range, object style) => range.set_Style(ref style);

    /// <summary>
    /// The paragraphs' ranges, taken before any edit (a range follows the edits made after).
    /// </summary>
    private static List<Range> ParagraphRanges(Paragraphs paragraphs)
    {
        var ranges = new List<Range>(paragraphs.Count);
        for (var index = 1; index <= paragraphs.Count; index++)
        {
            ranges.Add(paragraphs[index].Range);
        }

        return ranges;
    }
}
