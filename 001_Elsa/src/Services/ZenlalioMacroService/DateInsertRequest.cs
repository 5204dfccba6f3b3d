namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// What the date dialog sends with "insert": the date and how to write it. The same options as
/// BuildDateText takes.
/// </summary>
public sealed class DateInsertRequest
{
    /// <summary>
    /// The date as entered, read by ParseFlexibleDate (for example "2024-05-03", "2024/5/3" or
    /// "令和6年5月3日"). Null or blank means today.
    /// </summary>
    public string? Date { get; set; }

    public ZenlalioDateFormatKind FormatKind { get; set; } = ZenlalioDateFormatKind.Gregorian;

    /// <summary>
    /// Full-width digits (２０２４年) instead of half-width ones.
    /// </summary>
    public bool UseWideDigits { get; set; }

    /// <summary>
    /// Adds the weekday in brackets, for example （金）.
    /// </summary>
    public bool IncludeWeekday { get; set; }

    /// <summary>
    /// Marks a national holiday with 祝 in the brackets.
    /// </summary>
    public bool IncludeHoliday { get; set; }
}
