namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// One version in a Box file's version history.
/// </summary>
public class BoxFileVersionEntry
{
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Kept as text, as the server sends it.
    /// </summary>
    public string? VersionNumber { get; set; }

    /// <summary>
    /// The file name that version had.
    /// </summary>
    public string? FileName { get; set; }

    public long? Size { get; set; }

    public string? ModifiedAt { get; set; }

    /// <summary>
    /// Display name of the user who uploaded the version.
    /// </summary>
    public string? ModifiedBy { get; set; }
}
