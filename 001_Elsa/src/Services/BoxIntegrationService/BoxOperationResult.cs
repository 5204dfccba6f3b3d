namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// Outcome of a Box operation that returns no item, such as a delete.
/// </summary>
public class BoxOperationResult
{
    public bool Success { get; set; }

    /// <summary>
    /// Set only on failure, when the server or the exception gave a reason.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// "success" or "error", read from Success.
    /// </summary>
    public string Status => Success ? "success" : "error";

    /// <summary>
    /// The failure reason (ErrorMessage); null on success.
    /// </summary>
    public string? Message => ErrorMessage;
}
