using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// The Zenlalio macros. Each edit of the document is one undo entry named after its macro; a bad
/// request throws before the document is touched, and the message of what it throws is what the
/// dialog shows. This part holds the date rules, the text-width rules and the shared edit helpers;
/// the macros themselves are in the other parts of the class.
/// </summary>
public sealed partial class ZenlalioMacroService : IZenlalioMacroService
{
    /// <summary>
    /// Newest first. An era runs from its start until the start of the one above it.
    /// </summary>
    private static readonly (string Name, string Letter, DateTime Start)[] Eras =
    {
        ("令和", "R", new DateTime(2019, 5, 1)),
        ("平成", "H", new DateTime(1989, 1, 8)),
        ("昭和", "S", new DateTime(1926, 12, 25)),
    };

    private const string WeekdayNames = "日月火水木金土";

    private static readonly Regex EraDate = new(@"^(令和|平成|昭和|[RHSrhs])(元|\d{1,2})[年./-](\d{1,2})[月./-](\d{1,2})日?$");
    private static readonly Regex YearMonthDay = new(@"^(\d{4})[年./-](\d{1,2})[月./-](\d{1,2})日?$");
    private static readonly Regex CompactDate = new(@"^(\d{4})(\d{2})(\d{2})$");
    private static readonly Regex MonthDay = new(@"^(\d{1,2})[月./-](\d{1,2})日?$");

    /// <summary>
    /// Reads a date written as 2024-05-03, 2024/5/3, 2024.5.3, 20240503, 2024年5月3日, 令和6年5月3日,
    /// 令和元年5月1日 or R6.5.3, in half- or full-width characters; bracketed parts (a weekday, an era
    /// in brackets) are ignored. A month and day alone fall in today's year, and null or blank input
    /// is today. Anything else, or a day that does not exist (in its era), throws FormatException.
    /// </summary>
    public DateTime ParseFlexibleDate(string? input, DateTime today)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return today.Date;
        }

        var text = Regex.Replace(input!.Normalize(NormalizationForm.FormKC), @"\([^()]*\)|\s+", string.Empty);
        DateTime? date = null;
        Match match;
        if ((match = EraDate.Match(text)).Success)
        {
            var index = Array.FindIndex(Eras, e => e.Name == match.Groups[1].Value
                || string.Equals(e.Letter, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
            var era = Eras[index];
            var eraYear = match.Groups[2].Value == "元" ? 1 : int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            date = MakeDate(era.Start.Year + eraYear - 1, match.Groups[3].Value, match.Groups[4].Value);
            var eraEnd = index > 0 ? Eras[index - 1].Start : DateTime.MaxValue;
            if (eraYear < 1 || date < era.Start || date >= eraEnd)
            {
                date = null;
            }
        }
        else if ((match = YearMonthDay.Match(text)).Success || (match = CompactDate.Match(text)).Success)
        {
            date = MakeDate(int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), match.Groups[2].Value, match.Groups[3].Value);
        }
        else if ((match = MonthDay.Match(text)).Success)
        {
            date = MakeDate(today.Year, match.Groups[1].Value, match.Groups[2].Value);
        }

        return date ?? throw new FormatException($"「{input}」を日付として読み取れません。");
    }

    private static DateTime? MakeDate(int year, string month, string day)
    {
        var m = int.Parse(month, CultureInfo.InvariantCulture);
        var d = int.Parse(day, CultureInfo.InvariantCulture);
        if (year < 1 || year > 9999 || m < 1 || m > 12 || d < 1 || d > DateTime.DaysInMonth(year, m))
        {
            return null;
        }

        return new DateTime(year, m, d);
    }

    /// <summary>
    /// Writes a date as 2024年5月3日 (Gregorian), 令和6年5月3日 (Reiwa: the era of the date, so
    /// 平成 or 昭和 before 令和, and 元年 for an era's first year), 2024年（令和6年）5月3日 or
    /// 令和6年（2024年）5月3日. The weekday and, for a national holiday, 祝 follow in brackets:
    /// （金・祝）. Wide digits are full-width. An era form of a date before 昭和 throws.
    /// </summary>
    public string BuildDateText(
        DateTime date,
        ZenlalioDateFormatKind formatKind,
        bool useWideDigits,
        bool includeWeekday,
        bool includeHoliday)
    {
        var gregorian = $"{date.Year}年";
        var text = formatKind switch
        {
            ZenlalioDateFormatKind.Reiwa => $"{EraYear(date)}{date.Month}月{date.Day}日",
            ZenlalioDateFormatKind.GregorianWithEra => $"{gregorian}（{EraYear(date)}）{date.Month}月{date.Day}日",
            ZenlalioDateFormatKind.ReiwaWithGregorian => $"{EraYear(date)}（{gregorian}）{date.Month}月{date.Day}日",
            _ => $"{gregorian}{date.Month}月{date.Day}日",
        };

        var marks = new List<string>();
        if (includeWeekday)
        {
            marks.Add(WeekdayNames[(int)date.DayOfWeek].ToString());
        }

        if (includeHoliday && IsHoliday(date))
        {
            marks.Add("祝");
        }

        if (marks.Count > 0)
        {
            text += "（" + string.Join("・", marks) + "）";
        }

        return useWideDigits ? WideDigits(text) : text;
    }

    private static string EraYear(DateTime date)
    {
        foreach (var era in Eras)
        {
            if (date >= era.Start)
            {
                var year = date.Year - era.Start.Year + 1;
                return era.Name + (year == 1 ? "元" : year.ToString(CultureInfo.InvariantCulture)) + "年";
            }
        }

        throw new ArgumentOutOfRangeException(nameof(date), date, "昭和より前の日付は和暦で書けません。");
    }

    /// <summary>
    /// A national holiday of Japan under the current holiday law (the one-off moves of single years
    /// are not kept), a substitute holiday after one that fell on a Sunday, or a day between two
    /// holidays.
    /// </summary>
    private static bool IsHoliday(DateTime date)
    {
        if (IsNamedHoliday(date))
        {
            return true;
        }

        for (var before = date.AddDays(-1); IsNamedHoliday(before); before = before.AddDays(-1))
        {
            if (before.DayOfWeek == DayOfWeek.Sunday)
            {
                return true;
            }
        }

        return IsNamedHoliday(date.AddDays(-1)) && IsNamedHoliday(date.AddDays(1));
    }

    private static bool IsNamedHoliday(DateTime date)
    {
        int y = date.Year, m = date.Month, d = date.Day;
        bool Monday(int nth) => date.DayOfWeek == DayOfWeek.Monday && (d - 1) / 7 == nth - 1;
        return (m, d) switch
        {
            (1, 1) or (2, 11) or (4, 29) or (5, 3) or (5, 4) or (5, 5) or (11, 3) or (11, 23) => true,
            (2, 23) => y >= 2020,
            (12, 23) => y >= 1989 && y <= 2018,
            (8, 11) => y >= 2016,
            _ => (m == 1 && Monday(2)) || (m == 7 && Monday(3)) || (m == 9 && Monday(3)) || (m == 10 && Monday(2))
                || (m == 3 && d == Equinox(y, 20.8431)) || (m == 9 && d == Equinox(y, 23.2488)),
        };
    }

    /// <summary>
    /// The day of the spring or autumn equinox by the usual approximation, which holds from 1980 to
    /// 2099; 0 outside those years.
    /// </summary>
    private static int Equinox(int year, double baseDay) =>
        year < 1980 || year > 2099 ? 0 : (int)(baseDay + 0.242194 * (year - 1980)) - (year - 1980) / 4;

    /// <summary>
    /// The input's first character after trimming, full-width: half-width letters, digits, symbols
    /// and katakana become their full-width forms (a compatibility form such as ① first becomes
    /// the character it stands for). Null or blank input gives an empty string.
    /// </summary>
    public string NormalizeSingleCharacterInput(string? input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return string.Empty;
        }

        var text = input!.Normalize(NormalizationForm.FormKC).Trim();
        return text.Length == 0 ? string.Empty : ToWide(StringInfo.GetNextTextElement(text));
    }

    /// <summary>
    /// Printable ASCII (not the space) to its full-width form.
    /// </summary>
    private static string ToWide(string text)
    {
        var builder = new StringBuilder(text.Length);
        foreach (var c in text)
        {
            builder.Append(c > ' ' && c <= '~' ? (char)(c + 0xFEE0) : c);
        }

        return builder.ToString();
    }

    private static string WideDigits(string text) => Regex.Replace(text, "[0-9]", m => ToWide(m.Value));

    /// <summary>
    /// Full-width digits to half-width ones.
    /// </summary>
    private static string NarrowDigits(string text) => Regex.Replace(text, "[０-９]", m => ((char)(m.Value[0] - 0xFEE0)).ToString());

    /// <summary>
    /// Runs one macro's edits on the active document as one undo entry.
    /// </summary>
    private static void Edit(Application application, string undoName, Action<Document> edit)
    {
        var document = application.ActiveDocument;
        var undo = application.UndoRecord;
        undo.StartCustomRecord(undoName);
        try
        {
            edit(document);
        }
        finally
        {
            undo.EndCustomRecord();
        }
    }

    /// <summary>
    /// Puts the text in place of the selection ('\r' starts a new paragraph) and leaves the caret
    /// after it.
    /// </summary>
    private static void ReplaceSelection(Application application, string text)
    {
        var range = application.Selection.Range;
        range.Text = text;
        range.Collapse(WdCollapseDirection.wdCollapseEnd);
        range.Select();
    }

    /// <summary>
    /// Rewrites every match of the pattern in the range's text, last first so that earlier offsets
    /// hold; a match whose replacement is the same text is left alone. Returns how many changed.
    /// </summary>
    private static int ReplaceMatches(Document document, Range within, Regex pattern, Func<Match, string> replacement)
    {
        var start = within.Start;
        var matches = pattern.Matches(within.Text ?? string.Empty).Cast<Match>().Reverse().ToList();
        var changed = 0;
        foreach (var match in matches)
        {
            var text = replacement(match);
            if (text == match.Value)
            {
                continue;
            }

            document.Range(start + match.Index, start + match.Index + match.Length).Text = text;
            changed++;
        }

        return changed;
    }

    /// <summary>
    /// The text lines of a block, empty ones left out, joined as paragraphs.
    /// </summary>
    private static string JoinLines(IEnumerable<string?> lines) =>
        string.Join("\r", lines.Where(line => !string.IsNullOrWhiteSpace(line)));
}
