namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// A Box folder as returned after it was created or updated.
/// </summary>
public class BoxFolderInfo
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Null for the root folder or when the server did not send the parent.
    /// </summary>
    public string? ParentId { get; set; }

    /// <summary>
    /// The timestamp as the server sent it; it is not parsed.
    /// </summary>
    public string? ModifiedAt { get; set; }
}
