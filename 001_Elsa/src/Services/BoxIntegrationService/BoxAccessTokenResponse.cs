namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// Result of a Box access token request, as the Elsa server reports it.
/// </summary>
public class BoxAccessTokenResponse
{
    /// <summary>
    /// "SUCCESS" when a token was issued; callers compare it before reading the token.
    /// </summary>
    public string Status { get; set; } = string.Empty;

    public string AccessToken { get; set; } = string.Empty;

    public string? RefreshToken { get; set; }

    /// <summary>
    /// Lifetime in seconds from the moment of the reply; null when the server gave none.
    /// </summary>
    public long? ExpiresInSeconds { get; set; }

    public string? Message { get; set; }
}
