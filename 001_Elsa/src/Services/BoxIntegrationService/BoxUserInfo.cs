namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// The Box user the access token belongs to.
/// </summary>
public class BoxUserInfo
{
    public string Id { get; set; } = string.Empty;

    public string? Name { get; set; }

    public string? Login { get; set; }

    public string? AvatarUrl { get; set; }
}
