namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// A corporate party (甲, 乙, ...). Text is kept as entered; an empty line is left out.
/// </summary>
public sealed class CorporatePartyRequest
{
    /// <summary>
    /// The party's label, for example 甲 or 乙.
    /// </summary>
    public string? PartyLabel { get; set; }

    /// <summary>
    /// 本店所在地
    /// </summary>
    public string? Address { get; set; }

    /// <summary>
    /// 商号. Required.
    /// </summary>
    public string? CompanyName { get; set; }

    /// <summary>
    /// 代表者の肩書（例：代表取締役）
    /// </summary>
    public string? RepresentativeTitle { get; set; }

    /// <summary>
    /// 代表者の氏名
    /// </summary>
    public string? RepresentativeName { get; set; }
}
