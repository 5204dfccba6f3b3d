namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// Result of the check made before an upload: "SUCCESS" when the upload may go ahead, "CONFLICT"
/// when a file of that name already exists (see Conflict).
/// </summary>
public class BoxPreflightCheckResponse
{
    public string Status { get; set; } = string.Empty;

    public string? Message { get; set; }

    /// <summary>
    /// Null when there is no conflict.
    /// </summary>
    public BoxConflictInfo? Conflict { get; set; }
}

/// <summary>
/// The file that blocks an upload.
/// </summary>
public class BoxConflictInfo
{
    public string ExistingFileId { get; set; } = string.Empty;

    public string? Sha1 { get; set; }

    public string ErrorCode { get; set; } = string.Empty;
}
