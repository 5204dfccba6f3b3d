/*
 * Carries an access token reply as read-only values, each set once by the constructor.
 */
namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// アクセストークンレスポンスモデル
/// </summary>
public class SharePointAccessTokenResponse
{
    public string AccessToken { get; }

    public string? RefreshToken { get; }

    public long ExpiresIn { get; }

    public string? Scope { get; }

    public string? TokenType { get; }

    /// <summary>
    /// Arguments are stored as given, with no validation or null check, so a null access token
    /// passes through.
    /// </summary>
    public SharePointAccessTokenResponse(
        string accessToken, string? refreshToken, long expiresIn, string? scope, string? tokenType)
    {
        AccessToken = accessToken;
        RefreshToken = refreshToken;
        ExpiresIn = expiresIn;
        Scope = scope;
        TokenType = tokenType;
    }
}
