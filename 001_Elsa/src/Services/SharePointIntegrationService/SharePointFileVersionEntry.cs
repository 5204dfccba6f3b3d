/*
 * Describes one version of a file; Id defaults to empty, and only the modification fields may be
 * null.
 */
using System;

namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// SharePointファイルバージョンエントリモデル
/// </summary>
public class SharePointFileVersionEntry
{
    public string Id { get; set; } = string.Empty;

    public long Size { get; set; }

    public DateTimeOffset? LastModifiedDateTime { get; set; }

    public string? LastModifiedBy { get; set; }
}
