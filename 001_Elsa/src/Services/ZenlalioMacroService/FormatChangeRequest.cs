namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// What the format dialog sends with "change": the form the selected date is rewritten in. The
/// options mean what they mean in <see cref="DateInsertRequest"/>.
/// </summary>
public sealed class FormatChangeRequest
{
    public ZenlalioDateFormatKind FormatKind { get; set; } = ZenlalioDateFormatKind.Gregorian;

    public bool UseWideDigits { get; set; }

    public bool IncludeWeekday { get; set; }

    public bool IncludeHoliday { get; set; }
}
