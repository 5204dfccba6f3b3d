namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// What the single-character full-width dialog sends with "process".
/// </summary>
public sealed class FullWidthSingleCharacterRequest
{
    /// <summary>
    /// The character as typed, half- or full-width. NormalizeSingleCharacterInput reads it.
    /// </summary>
    public string? Character { get; set; }
}
