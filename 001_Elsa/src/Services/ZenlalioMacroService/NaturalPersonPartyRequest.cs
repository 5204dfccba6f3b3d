namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// An individual party (甲, 乙, ...) as the natural-person dialog sends it with
/// "submitNaturalPersonParty". Text is kept as entered; an empty line is left out.
/// </summary>
public sealed class NaturalPersonPartyRequest
{
    /// <summary>
    /// The party's label, for example 甲 or 乙.
    /// </summary>
    public string? PartyLabel { get; set; }

    /// <summary>
    /// 住所
    /// </summary>
    public string? Address { get; set; }

    /// <summary>
    /// 氏名. Required.
    /// </summary>
    public string? Name { get; set; }
}
