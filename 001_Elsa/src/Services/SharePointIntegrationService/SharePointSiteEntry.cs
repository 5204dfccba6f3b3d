/*
 * Describes one site; every string except Description defaults to empty, so only Description is
 * declared nullable.
 */
namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// SharePointサイトエントリモデル
/// </summary>
public class SharePointSiteEntry
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string WebUrl { get; set; } = string.Empty;

    public string? Description { get; set; }
}
