using Newtonsoft.Json;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// The token endpoint's answer to an authorization-code exchange.
/// </summary>
public sealed class OAuthTokenResponse
{
    [JsonProperty("id_token")]
    public string IdToken { get; set; } = string.Empty;

    [JsonProperty("access_token")]
    public string AccessToken { get; set; } = string.Empty;

    [JsonProperty("refresh_token")]
    public string? RefreshToken { get; set; }
}
