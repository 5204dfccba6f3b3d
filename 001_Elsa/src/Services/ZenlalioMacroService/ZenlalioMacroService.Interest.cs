using System;
using System.Globalization;
using System.Text;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// The interest calculation: simple interest at a yearly rate, by the day.
/// </summary>
public sealed partial class ZenlalioMacroService
{
    /// <summary>
    /// Puts the text BuildInterestCalculationText builds in place of the selection.
    /// </summary>
    public void InsertInterestCalculation(Application application, InterestCalculationRequest request, DateTime today)
    {
        var text = BuildInterestCalculationText(request, today);
        Edit(application, "金利計算", _ => ReplaceSelection(application, text));
    }

    /// <summary>
    /// The interest on the principal at the yearly rate from the start date to the end date (blank:
    /// today). The start date is the day after the due date and is counted only with
    /// IncludeFirstDay. Each calendar year's days are divided by that year's length, 366 in a leap
    /// year unless AlwaysUse365Days; the sum is rounded to the yen (UseRounding) or cut to it.
    /// DailyRateOnly gives the interest of one day instead (in the start date's year, today's when
    /// blank). Lines: principal, rate, period with its days, the formula and the interest; wide
    /// output is full-width. Unreadable amounts or dates, a missing start date or an end before the
    /// first counted day throw.
    /// </summary>
    public string BuildInterestCalculationText(InterestCalculationRequest request, DateTime today)
    {
        var principal = ParseNumber(request.Principal, "元本");
        var rate = ParseNumber(request.InterestRate, "利率");
        if (principal <= 0 || rate < 0)
        {
            throw new ArgumentException("元本は正の数、利率は 0 以上の数で入力してください。");
        }

        int YearLength(int year) => !request.AlwaysUse365Days && DateTime.IsLeapYear(year) ? 366 : 365;
        decimal Settle(decimal value) => request.UseRounding ? Math.Round(value, 0, MidpointRounding.AwayFromZero) : Math.Floor(value);
        var settleNote = request.UseRounding ? "円未満四捨五入" : "円未満切捨て";
        var amount = $"{Yen(principal)}円×{rate.ToString("0.##########", CultureInfo.InvariantCulture)}%";
        string lines;

        if (request.DailyRateOnly)
        {
            var year = ParseFlexibleDate(request.StartDate, today).Year;
            var daily = Settle(principal * rate / 100m / YearLength(year));
            lines = $"日額　{amount}÷{YearLength(year)}日＝{Yen(daily)}円（{settleNote}）";
        }
        else
        {
            Require(request.StartDate, "始期を入力してください。");
            var start = ParseFlexibleDate(request.StartDate, today);
            var end = ParseFlexibleDate(request.EndDate, today);
            var first = request.IncludeFirstDay ? start : start.AddDays(1);
            if (end < first)
            {
                throw new ArgumentException("終期が始期より前です。");
            }

            var parts = new List<string>();
            var interest = 0m;
            for (var year = first.Year; year <= end.Year; year++)
            {
                var from = year == first.Year ? first : new DateTime(year, 1, 1);
                var to = year == end.Year ? end : new DateTime(year, 12, 31);
                var days = (to - from).Days + 1;
                parts.Add($"{amount}×{days}日÷{YearLength(year)}日");
                interest += principal * rate / 100m * days / YearLength(year);
            }

            string Day(DateTime date) => BuildDateText(date, ZenlalioDateFormatKind.Gregorian, false, request.IncludeDayOfWeek, false);
            lines = JoinLines(new[]
            {
                $"元本　{Yen(principal)}円",
                $"利率　年{rate.ToString("0.##########", CultureInfo.InvariantCulture)}%",
                $"期間　{Day(start)}から{Day(end)}まで（{(end - first).Days + 1}日間）",
                "計算　" + string.Join("＋", parts),
                $"利息　{Yen(Settle(interest))}円（{settleNote}）",
            });
        }

        return request.UseWideOutput ? ToWide(lines) : lines;
    }

    private static string Yen(decimal value) => value.ToString("#,0", CultureInfo.InvariantCulture);

    /// <summary>
    /// A number as entered: half- or full-width, with thousands separators, 円, 年 or % around it.
    /// </summary>
    private static decimal ParseNumber(string? input, string name)
    {
        var text = (input ?? string.Empty).Normalize(NormalizationForm.FormKC);
        text = new string(text.Where(c => !char.IsWhiteSpace(c) && c != ',' && c != '円' && c != '年' && c != '%').ToArray());
        if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value))
        {
            throw new FormatException($"{name}「{input}」を数値として読み取れません。");
        }

        return value;
    }
}
