using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Elsa.Authentication.Cognito;

/// <summary>
/// Refreshes the tokens at the OAuth 2.0 token endpoint of the Cognito domain: the Managed Login
/// domain when one is given, otherwise the domain under <see cref="DomainSettingKey"/> in the
/// add-in's configuration.
/// </summary>
public class CognitoClient : ICognitoClient
{
    public const string DomainSettingKey = "CognitoDomain";

    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

    private readonly string _clientId;
    private readonly string _region;
    private readonly string? _tokenEndpoint;
    private ILogger? _logger;

    public CognitoClient(string clientId, string region, string? cognitoDomain)
    {
        _clientId = clientId;
        _region = region;
        var domain = cognitoDomain ?? ConfigurationManager.AppSettings[DomainSettingKey];
        _tokenEndpoint = string.IsNullOrWhiteSpace(domain) ? null : domain!.Trim().TrimEnd('/') + "/oauth2/token";
    }

    private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(CognitoClient));

    /// <summary>
    /// Returns the new tokens, keeping the given refresh token when the endpoint sends none.
    /// Throws <see cref="RefreshTokenExpiredException"/> when the endpoint refuses the refresh
    /// token; returns null on any other refusal or when no domain is configured. Network errors
    /// reach the caller.
    /// </summary>
    public async Task<AuthTokenInfo?> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken)
    {
        if (_tokenEndpoint == null)
        {
            Logger.LogWarning("No Cognito domain is configured for client {ClientId} ({Region}); the token cannot be refreshed", _clientId, _region);
            return null;
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, _tokenEndpoint)
        {
            Content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["client_id"] = _clientId,
                ["refresh_token"] = refreshToken,
            })
        };
        using var response = await HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            var error = TryReadError(body);
            if (response.StatusCode == HttpStatusCode.BadRequest && error == "invalid_grant")
                throw new RefreshTokenExpiredException("The refresh token was refused: " + error);

            Logger.LogWarning("Token refresh failed with HTTP {StatusCode} ({Error})", (int)response.StatusCode, error ?? "n/a");
            return null;
        }

        var json = JObject.Parse(body);
        var idToken = json.Value<string>("id_token");
        var accessToken = json.Value<string>("access_token");
        if (string.IsNullOrEmpty(idToken) || string.IsNullOrEmpty(accessToken))
        {
            Logger.LogWarning("Token refresh response lacks the ID or access token");
            return null;
        }

        return new AuthTokenInfo(idToken!, accessToken!, json.Value<string>("refresh_token") ?? refreshToken);
    }

    private static string? TryReadError(string body)
    {
        try
        {
            return JObject.Parse(body).Value<string>("error");
        }
        catch (Exception)
        {
            return null;
        }
    }
}
