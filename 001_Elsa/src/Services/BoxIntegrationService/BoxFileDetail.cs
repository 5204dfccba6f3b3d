namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// Metadata of a Box file (or folder) read from the Elsa server. ModifiedBy, Lock and SharedLink
/// are null when the file has none.
/// </summary>
public class BoxFileDetail
{
    public string Type { get; set; } = string.Empty;

    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public long? Size { get; set; }

    public string? Sha1 { get; set; }

    /// <summary>
    /// The timestamp as the server sent it; it is not parsed.
    /// </summary>
    public string? ModifiedAt { get; set; }

    public BoxUserSummary? ModifiedBy { get; set; }

    public string? ParentId { get; set; }

    public BoxLockInfo? Lock { get; set; }

    public BoxSharedLinkInfo? SharedLink { get; set; }
}

/// <summary>
/// The Box user who last changed a file.
/// </summary>
public class BoxUserSummary
{
    public string Id { get; set; } = string.Empty;

    public string? Name { get; set; }

    public string? Login { get; set; }
}

/// <summary>
/// The lock held on a Box file.
/// </summary>
public class BoxLockInfo
{
    public string? CreatedById { get; set; }

    public string? CreatedByName { get; set; }

    public string? CreatedAt { get; set; }

    /// <summary>
    /// Null when the lock does not expire.
    /// </summary>
    public string? ExpiredAt { get; set; }

    public bool IsDownloadPrevented { get; set; }
}

/// <summary>
/// The shared link set on a Box file.
/// </summary>
public class BoxSharedLinkInfo
{
    public string Url { get; set; } = string.Empty;

    public string? Access { get; set; }

    public string? DownloadUrl { get; set; }

    public string? UnsharedAt { get; set; }

    /// <summary>
    /// Null when the server did not say.
    /// </summary>
    public bool? CanDownload { get; set; }
}
