/*
 * Builds the OAuth2 authorization-code-with-PKCE URL for the hosted authorize endpoint, either for
 * the real sign-in or for a locale cookie priming request. Both public methods pass their values
 * to BuildCore. Build uses the main domain, client id and identity provider. The priming path
 * instead uses the locale cookie domain and client id, drops the identity provider and adds
 * prompt=none.
 */
using System;
using System.Collections.Generic;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Builds the Cognito Managed Login authorize URL hosted on the configured custom domain.
/// </summary>
public static class ManagedLoginAuthorizeUrlBuilder
{
    /// <summary>
    /// Builds the authorize URL hosted on the custom domain with PKCE.
    /// </summary>
    public static string Build(ManagedLoginSettings settings, string redirectUri, string state, string nonce, string codeChallenge)
    {
        return BuildCore(settings, settings.Domain, settings.ClientId, redirectUri, state, nonce, codeChallenge, settings.IdentityProvider, settings.Language, priming: false);
    }

    /// <summary>
    /// Builds a short-lived authorize URL intended only to copy a locale cookie before running the real bearer sign-in.
    /// Returns <c>null</c> when no language is configured.
    /// </summary>
    public static string? TryBuildLocaleCookiePrimingUrl(ManagedLoginSettings settings, string redirectUri, string state, string nonce, string codeChallenge)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));

        // A whitespace-only language also returns null, so no priming URL is produced.
        if (string.IsNullOrWhiteSpace(settings.Language))
            return null;

        // Passing string.Empty as the identity provider means a priming URL never carries
        // identity_provider.
        return BuildCore(
            settings,
            settings.LocaleCookieDomain,
            settings.LocaleCookieClientId,
            redirectUri,
            state,
            nonce,
            codeChallenge,
            string.Empty,
            settings.Language,
            priming: true);
    }

    private static string BuildCore(
        ManagedLoginSettings settings,
        string hostDomain,
        string clientId,
        string redirectUri,
        string state,
        string nonce,
        string codeChallenge,
        string identityProvider,
        string language,
        bool priming)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));
        if (string.IsNullOrWhiteSpace(redirectUri))
            throw new ArgumentException("redirectUri", nameof(redirectUri));
        if (string.IsNullOrWhiteSpace(state))
            throw new ArgumentException("state", nameof(state));
        if (string.IsNullOrWhiteSpace(nonce))
            throw new ArgumentException("nonce", nameof(nonce));
        if (string.IsNullOrWhiteSpace(codeChallenge))
            throw new ArgumentException("codeChallenge", "codeChallenge");

        // code_challenge_method is fixed to S256, so under PKCE the caller's codeChallenge must be
        // the base64url SHA-256 of its verifier. Each value is escaped on its own before joining.
        var parameters = new List<string>
        {
            "response_type=code",
            "client_id=" + Uri.EscapeDataString(clientId),
            "redirect_uri=" + Uri.EscapeDataString(redirectUri),
            "scope=" + Uri.EscapeDataString(settings.Scopes),
            "state=" + Uri.EscapeDataString(state),
            "nonce=" + Uri.EscapeDataString(nonce),
            "code_challenge_method=S256",
            "code_challenge=" + Uri.EscapeDataString(codeChallenge)
        };

        // Both parameters get the same value, so a language of "de" adds lang=de&ui_locales=de.
        if (!string.IsNullOrWhiteSpace(language))
        {
            parameters.Add("lang=" + Uri.EscapeDataString(language));
            parameters.Add("ui_locales=" + Uri.EscapeDataString(language));
        }

        if (priming)
            parameters.Add("prompt=none");

        if (!string.IsNullOrWhiteSpace(identityProvider))
            parameters.Add("identity_provider=" + Uri.EscapeDataString(identityProvider));

        // The host is not validated here, so an empty domain yields the relative string
        // "/oauth2/authorize?...".
        return hostDomain + "/oauth2/authorize?" + string.Join("&", parameters);
    }
}
