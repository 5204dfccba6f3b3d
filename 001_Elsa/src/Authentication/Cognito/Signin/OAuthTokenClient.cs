using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Client of the OAuth 2.0 token endpoint (<c>{domain}/oauth2/token</c>) of the Managed Login
/// domain, for a public app client (no secret, PKCE).
/// </summary>
public sealed class OAuthTokenClient : IDisposable
{
    private readonly string _clientId;
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly string _tokenEndpoint;

    public OAuthTokenClient(string domain, string clientId)
    {
        _tokenEndpoint = (domain ?? string.Empty).TrimEnd('/') + "/oauth2/token";
        _clientId = clientId;
    }

    /// <summary>
    /// Exchanges the authorization code for tokens. Throws <see cref="SigninException"/> when the
    /// endpoint refuses or answers without an ID or access token.
    /// </summary>
    public async Task<OAuthTokenResponse> ExchangeCodeAsync(string code, string redirectUri, string codeVerifier, CancellationToken cancellationToken)
    {
        using var content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["client_id"] = _clientId,
            ["code"] = code,
            ["redirect_uri"] = redirectUri,
            ["code_verifier"] = codeVerifier,
        });
        using var response = await _httpClient.PostAsync(_tokenEndpoint, content, cancellationToken).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new SigninException("The token endpoint refused the authorization code: " + body,
                new HttpRequestException(response.ReasonPhrase), (int)response.StatusCode);
        }

        var tokens = JsonConvert.DeserializeObject<OAuthTokenResponse>(body);
        if (tokens == null || string.IsNullOrWhiteSpace(tokens.IdToken) || string.IsNullOrWhiteSpace(tokens.AccessToken))
            throw new SigninException("The token endpoint answered without an ID or access token.");
        return tokens;
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }
}
