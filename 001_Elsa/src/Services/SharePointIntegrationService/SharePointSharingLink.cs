/*
 * Describes a sharing link; the id and URL default to empty strings, and other details may be
 * null.
 */
using System;

namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// SharePoint共有リンクモデル
/// </summary>
public class SharePointSharingLink
{
    public string PermissionId { get; set; } = string.Empty;

    public string WebUrl { get; set; } = string.Empty;

    public string? Type { get; set; }

    public string? Scope { get; set; }
    
    public DateTimeOffset? ExpirationDateTime { get; set; }

    /// <summary>
    /// This is a nullable bool, so a missing value stays distinct from false.
    /// </summary>
    public bool? HasPassword { get; set; }
}
