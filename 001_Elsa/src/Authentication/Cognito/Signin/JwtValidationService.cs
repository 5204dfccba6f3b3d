using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Checks an ID token against the user pool: its signature with the pool's published keys
/// (<c>{issuer}/.well-known/jwks.json</c>), the issuer, the audience, the lifetime and the nonce.
/// </summary>
public sealed class JwtValidationService : IJwtValidationService, IDisposable
{
    /// <summary>
    /// The 30-second timeout is shorter than HttpClient's default of 100 seconds, so a stalled key
    /// request fails the sign-in sooner.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly string _issuer;
    private IList<SecurityKey>? _signingKeys;

    public JwtValidationService(string issuer)
    {
        // A null issuer becomes empty, and trailing slashes are dropped, so "a/b/" gives the key
        // URL "a/b/.well-known/jwks.json" with a single slash.
        _issuer = (issuer ?? string.Empty).TrimEnd('/');
    }

    /// <inheritdoc />
    public async Task ValidateIdTokenAsync(string idToken, string expectedAudience, string expectedNonce, CancellationToken cancellationToken)
    {
        // Keys are fetched on first use and kept for the life of the instance. A failed fetch
        // throws before anything is stored, so the next call retries it.
        var keys = _signingKeys ??= await FetchSigningKeysAsync(cancellationToken).ConfigureAwait(false);
        var parameters = new TokenValidationParameters
        {
            ValidIssuer = _issuer,
            ValidAudience = expectedAudience,
            IssuerSigningKeys = keys,
            ValidateIssuerSigningKey = true,
            ValidateLifetime = true,
        };

        var handler = new JwtSecurityTokenHandler();
        try
        {
            var principal = handler.ValidateToken(idToken, parameters, out _);
            // The nonce is compared only after the signature has been validated. A token without a
            // nonce claim fails unless expectedNonce is null.
            if (!string.Equals(principal.FindFirst("nonce")?.Value, expectedNonce, StringComparison.Ordinal))
                throw new SigninException("The ID token's nonce does not match this sign-in.");
        }
        catch (SecurityTokenException ex)
        {
            throw new SigninException("The ID token is not valid: " + ex.Message, ex);
        }
        catch (ArgumentException ex)
        {
            // This catches a token string that is null, empty or not a JWT at all.
            throw new SigninException("The ID token cannot be read: " + ex.Message, ex);
        }
    }

    private async Task<IList<SecurityKey>> FetchSigningKeysAsync(CancellationToken cancellationToken)
    {
        using var response = await _httpClient.GetAsync(_issuer + "/.well-known/jwks.json", cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new SigninException("The user pool's keys could not be loaded.", new HttpRequestException(response.ReasonPhrase), (int)response.StatusCode);
        var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        return new JsonWebKeySet(json).GetSigningKeys();
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }
}
