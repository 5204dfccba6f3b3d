/*
 * Describes one file or folder item, told apart by IsFolder; Id and Name default to empty strings,
 * while URL, type, dates and parent are nullable.
 */
using System;

namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// SharePointアイテムエントリモデル
/// </summary>
public class SharePointItemEntry
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public long Size { get; set; }

    public string? WebUrl { get; set; }

    public bool IsFolder { get; set; }

    public string? MimeType { get; set; }

    public DateTimeOffset? CreatedDateTime { get; set; }

    public DateTimeOffset? LastModifiedDateTime { get; set; }

    public string? ParentId { get; set; }
}
