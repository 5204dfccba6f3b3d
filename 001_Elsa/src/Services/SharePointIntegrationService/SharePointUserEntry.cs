/*
 * Describes one user; Id defaults to an empty string, and the name and mail fields are nullable.
 */
namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// SharePointユーザーエントリモデル
/// </summary>
public class SharePointUserEntry
{
    public string Id { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    public string? Mail { get; set; }

    public string? UserPrincipalName { get; set; }
}
