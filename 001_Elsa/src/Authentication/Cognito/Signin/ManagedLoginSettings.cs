using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Managed Login configuration for browser-based authorization code + PKCE sign-in.
/// </summary>
public sealed class ManagedLoginSettings
{
    /// <summary>The appSettings key of the app client id.</summary>
    public const string ClientIdSettingKey = "CognitoClientId";

    private const string IssuerSettingKey = "CognitoIssuer";

    /// <summary>
    /// The appSettings key of the loopback ports (comma-separated) the sign-in's browser returns to.
    /// </summary>
    private const string RedirectPortsSettingKey = "CognitoRedirectPorts";

    private const string AppScopes = "openid email profile";

    private static readonly TimeSpan AppTimeout = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Initializes a new <see cref="ManagedLoginSettings"/> instance.
    /// </summary>
    /// <param name="enabled">True when Managed Login should be used for interactive sign-in.</param>
    /// <param name="domain">The custom domain hosting Managed Login.</param>
    /// <param name="issuer">The Cognito user-pool issuer.</param>
    /// <param name="clientId">The app client id for Managed Login sign-in.</param>
    /// <param name="identityProvider">The optional identity provider identifier to target directly.</param>
    /// <param name="scopes">The OAuth2/OIDC scopes to request. <c>openid</c> is always included.</param>
    /// <param name="redirectPorts">The loopback ports used for browser callback interception.</param>
    /// <param name="timeout">How long to wait for the browser callback before failing the flow.</param>
    /// <param name="fullLogoutEnabled">True when the hosted UI logout endpoint should be used after local sign-out.</param>
    /// <param name="postLogoutRedirectUri">The optional post-logout redirect target passed to Cognito's logout endpoint.</param>
    /// <param name="idpLogoutDomain">The optional IdP hosted UI domain used for the upstream sign-out.</param>
    /// <param name="idpLogoutClientId">The upstream IdP app client id paired with <paramref name="idpLogoutDomain"/>.</param>
    /// <param name="idpPostLogoutRedirectUri">The optional upstream IdP post-logout redirect target.</param>
    /// <param name="language">The optional sign-in language passed to Managed Login when present.</param>
    /// <param name="localeCookiePrimingEnabled">True to allow a short-lived prompt=none Managed Login preflight before sign-in.</param>
    public ManagedLoginSettings(
        bool enabled,
        string domain,
        string issuer,
        string clientId,
        string identityProvider,
        string scopes,
        IEnumerable<int> redirectPorts,
        TimeSpan timeout,
        bool fullLogoutEnabled = false,
        string postLogoutRedirectUri = null,
        string idpLogoutDomain = null,
        string idpLogoutClientId = null,
        string idpPostLogoutRedirectUri = null,
        string language = null,
        bool localeCookiePrimingEnabled = true)
    {
        Enabled = enabled;
        // TrimEnd strips repeated trailing slashes too, so path-appending builders get one
        // separator. Null becomes empty, so none of the string properties is ever null.
        Domain = (domain ?? string.Empty).Trim().TrimEnd('/');
        Issuer = (issuer ?? string.Empty).Trim().TrimEnd('/');
        // Client ids are trimmed but not otherwise checked; blank means unset.
        ClientId = (clientId ?? string.Empty).Trim();
        IdentityProvider = (identityProvider ?? string.Empty).Trim();
        Scopes = NormalizeScopes(scopes);
        RedirectPorts = NormalizeRedirectPorts(redirectPorts);
        // Timeout is stored as given. Zero or negative is accepted here but makes IsConfigured
        // false.
        Timeout = timeout;
        FullLogoutEnabled = fullLogoutEnabled;
        // Post-logout targets are only trimmed. An invalid value counts as unset in
        // IsFullLogoutConfigured and is rejected again when a logout URL is built.
        PostLogoutRedirectUri = NormalizeOptionalValue(postLogoutRedirectUri);
        // IdpLogoutDomain and IdpLogoutClientId serve two roles: the upstream logout and the
        // locale cookie host. Either role needs a valid http(s) domain and a non-blank client id.
        IdpLogoutDomain = NormalizeOptionalValue(idpLogoutDomain).TrimEnd('/');
        IdpLogoutClientId = (idpLogoutClientId ?? string.Empty).Trim();
        IdpPostLogoutRedirectUri = NormalizeOptionalValue(idpPostLogoutRedirectUri);
        Language = NormalizeLanguage(language);
        // Priming defaults to on, but ShouldPrimeLocaleCookie also needs a language and the IdP
        // pair. The priming URL builder itself checks only Language and falls back to Domain and
        // ClientId when the IdP pair is absent.
        LocaleCookiePrimingEnabled = localeCookiePrimingEnabled;
    }

    /// <summary>
    /// The settings the add-in's app settings give (<c>CognitoDomain</c>, <c>CognitoIssuer</c>,
    /// <c>CognitoClientId</c>, <c>CognitoRedirectPorts</c>), enabled, with the scopes
    /// "openid email profile" and five minutes to wait for the browser.
    /// </summary>
    public static ManagedLoginSettings FromAppSettings(NameValueCollection appSettings)
    {
        return new ManagedLoginSettings(true, appSettings[CognitoClient.DomainSettingKey] ?? string.Empty,
            appSettings[IssuerSettingKey] ?? string.Empty, appSettings[ClientIdSettingKey] ?? string.Empty, string.Empty, AppScopes,
            (appSettings[RedirectPortsSettingKey] ?? string.Empty).Split(',').Select(port => int.TryParse(port, out var number) ? number : 0),
            AppTimeout);
    }

    /// <summary>
    /// True when Managed Login should be used for interactive sign-in.
    /// </summary>
    public bool Enabled { get; }

    /// <summary>
    /// The Cognito custom domain that hosts the Managed Login endpoints.
    /// </summary>
    public string Domain { get; }

    /// <summary>
    /// The Cognito user-pool issuer URL.
    /// </summary>
    public string Issuer { get; }

    /// <summary>
    /// The app client id for Managed Login sign-in.
    /// </summary>
    public string ClientId { get; }

    /// <summary>
    /// The optional identity provider identifier to target directly.
    /// </summary>
    public string IdentityProvider { get; }

    /// <summary>
    /// The OAuth2/OIDC scopes to request. <c>openid</c> is always included.
    /// </summary>
    public string Scopes { get; }

    /// <summary>
    /// The valid loopback redirect ports, distinct and in ascending order.
    /// </summary>
    public IReadOnlyList<int> RedirectPorts { get; }

    /// <summary>
    /// How long the login flow will wait for the browser callback before timing out.
    /// </summary>
    public TimeSpan Timeout { get; }

    /// <summary>
    /// True when successful local sign-out should continue into the hosted UI logout endpoint.
    /// </summary>
    public bool FullLogoutEnabled { get; }

    /// <summary>
    /// The post-logout redirect target passed to the custom-domain logout endpoint.
    /// </summary>
    public string PostLogoutRedirectUri { get; }

    /// <summary>
    /// The upstream IdP hosted UI domain.
    /// </summary>
    public string IdpLogoutDomain { get; }

    /// <summary>
    /// The IdP app client id paired with <see cref="IdpLogoutDomain"/>.
    /// </summary>
    public string IdpLogoutClientId { get; }

    /// <summary>
    /// The upstream IdP post-logout redirect target used as the IdP logout's <c>logout_uri</c>
    /// when no caller override is supplied.
    /// </summary>
    public string IdpPostLogoutRedirectUri { get; }

    /// <summary>
    /// The sign-in language code passed through Managed Login when present.
    /// </summary>
    public string Language { get; }

    /// <summary>
    /// True when a short-lived prompt=none Managed Login preflight may run before sign-in.
    /// </summary>
    public bool LocaleCookiePrimingEnabled { get; }

    /// <summary>
    /// Host that owns hosted-UI cookies: the IdP domain when configured, otherwise <see cref="Domain"/>.
    /// </summary>
    public string LocaleCookieDomain =>
        HasLocaleCookieIdpConfiguration
            ? IdpLogoutDomain
            : Domain;

    /// <summary>
    /// App client id paired with <see cref="LocaleCookieDomain"/> during language priming.
    /// </summary>
    public string LocaleCookieClientId =>
        HasLocaleCookieIdpConfiguration
            ? IdpLogoutClientId
            : ClientId;

    /// <summary>
    /// True when an auxiliary Cognito hosted UI cookie domain must be primed before the application client.
    /// </summary>
    public bool HasLocaleCookieIdpConfiguration =>
        HasValidAbsoluteUri(IdpLogoutDomain) &&
        !string.IsNullOrWhiteSpace(IdpLogoutClientId);

    /// <summary>
    /// True when prompt=none priming should run ahead of the main sign-in attempt.
    /// </summary>
    public bool ShouldPrimeLocaleCookie =>
        LocaleCookiePrimingEnabled &&
        !string.IsNullOrWhiteSpace(Language) &&
        HasLocaleCookieIdpConfiguration;

    /// <summary>
    /// True when all required settings are populated.
    /// </summary>
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(Domain) &&
        !string.IsNullOrWhiteSpace(Issuer) &&
        !string.IsNullOrWhiteSpace(ClientId) &&
        RedirectPorts.Count > 0 &&
        Timeout > TimeSpan.Zero;

    /// <summary>
    /// True when full hosted-UI logout is enabled and the domain, the app client id, and either a
    /// valid post-logout URI or the IdP logout configuration are present.
    /// </summary>
    public bool IsFullLogoutConfigured =>
        FullLogoutEnabled &&
        !string.IsNullOrWhiteSpace(Domain) &&
        !string.IsNullOrWhiteSpace(ClientId) &&
        (HasValidAbsoluteUri(PostLogoutRedirectUri) ||
         HasIdpLogoutConfiguration);

    /// <summary>
    /// True when an upstream IdP hosted UI domain and client id are configured, so that
    /// <see cref="ManagedLoginLogoutUrlBuilder.TryBuild"/> chains the IdP logout behind the
    /// custom-domain logout.
    /// </summary>
    public bool HasIdpLogoutConfiguration =>
        HasValidAbsoluteUri(IdpLogoutDomain) &&
        !string.IsNullOrWhiteSpace(IdpLogoutClientId);

    /// <summary>
    /// Ports outside 1..65535 are dropped, duplicates removed and the rest sorted: {8080, 0, 80,
    /// 8080, 70000} gives [80, 8080]. Null or all-invalid input gives an empty list, which makes
    /// IsConfigured false.
    /// </summary>
    private static IReadOnlyList<int> NormalizeRedirectPorts(IEnumerable<int> redirectPorts)
    {
        if (redirectPorts == null)
            return Array.Empty<int>();

        return redirectPorts
            .Where(p => p > 0 && p <= 65535)
            .Distinct()
            .OrderBy(p => p)
            .ToArray();
    }

    /// <summary>
    /// Scopes are split on spaces only, so tabs or commas stay inside a token. Duplicates are
    /// dropped case-insensitively, keeping the first spelling. openid is prepended when absent in
    /// any case: "profile email profile" gives "openid profile email", "OpenID email" stays as is,
    /// and null gives "openid".
    /// </summary>
    private static string NormalizeScopes(string scopes)
    {
        var normalizedScopes = (scopes ?? string.Empty)
            .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Trim())
            .Where(s => s.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (!normalizedScopes.Contains("openid", StringComparer.OrdinalIgnoreCase))
            normalizedScopes.Insert(0, "openid");

        return normalizedScopes.Count == 0
            ? "openid"
            : string.Join(" ", normalizedScopes);
    }

    private static string NormalizeOptionalValue(string value)
    {
        return (value ?? string.Empty).Trim();
    }

    /// <summary>
    /// Only trimming is applied, with no check against any list of languages. Whatever remains is
    /// sent verbatim as lang and ui_locales.
    /// </summary>
    private static string NormalizeLanguage(string language)
    {
        var normalized = (language ?? string.Empty).Trim();
        if (normalized.Length == 0)
            return string.Empty;

        return normalized;
    }

    /// <summary>
    /// True when <paramref name="uri"/> parses to an absolute http(s) URI.
    /// </summary>
    private static bool HasValidAbsoluteUri(string uri)
    {
        // A null or blank string fails to parse and returns false, so unset optional URLs read as
        // not configured.
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
            return false;

        return string.Equals(parsed.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
               string.Equals(parsed.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase);
    }
}
