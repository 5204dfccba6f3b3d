namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// Result of uploading a file or a new version of it to Box.
/// </summary>
public class BoxUploadResponse
{
    /// <summary>
    /// "SUCCESS" when the file was stored.
    /// </summary>
    public string Status { get; set; } = string.Empty;

    public string? Message { get; set; }

    /// <summary>
    /// The Box id of the stored file; null when the upload failed.
    /// </summary>
    public string? FileId { get; set; }
}
