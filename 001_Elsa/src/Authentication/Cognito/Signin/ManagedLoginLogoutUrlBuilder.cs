using System;
using System.Collections.Generic;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Builds hosted UI logout URLs for Cognito Managed Login apps.
/// <list type="bullet">
///   <item><description>
///     <b>RP-only</b> (<see cref="TryBuildRpLogoutUrl"/>): <c>/logout</c> on the custom domain with
///     <c>client_id</c> and <c>logout_uri</c>.
///   </description></item>
///   <item><description>
///     <b>IdP logout</b> (<see cref="TryBuildIdpLogoutUrl"/>): <c>/logout</c> on the upstream IdP's
///     hosted UI domain. Requires <b>both</b> <c>IdpLogoutDomain</c> and <c>IdpLogoutClientId</c>.
///   </description></item>
/// </list>
/// <see cref="TryBuild"/> picks the appropriate flow automatically, chaining the IdP logout
/// behind the custom domain logout when the IdP configuration is present.
/// </summary>
public static class ManagedLoginLogoutUrlBuilder
{
    /// <summary>
    /// Builds the RP-only Managed Login logout URL on the custom domain, or <c>null</c> when the
    /// domain/client/logout settings are missing or invalid.
    /// </summary>
    public static string? TryBuildRpLogoutUrl(ManagedLoginSettings settings, string postLogoutRedirectUri)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));

        // An invalid redirect yields null instead of throwing.
        if (!TryCreateAbsoluteUri(postLogoutRedirectUri, out var postLogoutUri))
            return null;

        return BuildLogoutUrlCore(settings.Domain, settings.ClientId, postLogoutUri.AbsoluteUri);
    }

    /// <summary>
    /// Builds the logout URL on the upstream IdP hosted UI domain with
    /// <paramref name="postLogoutRedirectUri"/> as its <c>logout_uri</c>.
    /// Returns <c>null</c> when the IdP logout configuration is incomplete or the redirect is not
    /// an absolute http(s) URL; callers should then fall back to <see cref="TryBuildRpLogoutUrl"/>.
    /// </summary>
    public static string? TryBuildIdpLogoutUrl(ManagedLoginSettings settings, string postLogoutRedirectUri)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));

        if (!settings.HasIdpLogoutConfiguration)
            return null;

        if (!TryCreateAbsoluteUri(postLogoutRedirectUri, out var postLogoutUri))
            return null;

        return BuildLogoutUrlCore(settings.IdpLogoutDomain, settings.IdpLogoutClientId, postLogoutUri.AbsoluteUri);
    }

    /// <summary>
    /// Auto-selects the right logout URL for the current settings. When an IdP logout domain is
    /// configured, the custom domain logout URL carries the IdP logout URL as its <c>logout_uri</c>;
    /// otherwise it carries the effective post-logout redirect.
    ///
    /// Returns <c>null</c> when <see cref="ManagedLoginSettings.IsFullLogoutConfigured"/> is <c>false</c>
    /// or no valid URL can be built.
    /// </summary>
    public static string? TryBuild(ManagedLoginSettings settings, string? postLogoutRedirectUriOverride = null)
    {
        if (settings == null)
            throw new ArgumentNullException(nameof(settings));
        if (!settings.IsFullLogoutConfigured)
            return null;

        // With an IdP chain, the result is a logout on Domain with client_id=ClientId and a fully
        // escaped logout_uri. That logout_uri is itself the IdP logout URL, carrying its own
        // client_id and logout_uri, so the custom-domain logout runs first and then hands over to
        // the IdP logout.
        var rpLogoutPoint = ResolveEffectivePostLogoutRedirectUri(settings, postLogoutRedirectUriOverride);
        var outerLogoutLogoutUri = rpLogoutPoint;

        if (settings.HasIdpLogoutConfiguration)
        {
            var innerLogoutUri = ResolveInnerLogoutUri(settings, rpLogoutPoint, postLogoutRedirectUriOverride);
            if (string.IsNullOrWhiteSpace(innerLogoutUri))
                return null;

            var idpLogoutUrl = BuildLogoutUrlCore(
                settings.IdpLogoutDomain,
                settings.IdpLogoutClientId,
                innerLogoutUri!);
            if (string.IsNullOrWhiteSpace(idpLogoutUrl))
                return null;

            outerLogoutLogoutUri = idpLogoutUrl!;
        }
        else if (rpLogoutPoint.Length == 0)
        {
            // Without an IdP chain there is no other logout target, so an empty redirect ends with
            // null.
            return null;
        }

        return BuildLogoutUrlCore(settings.Domain, settings.ClientId, outerLogoutLogoutUri);
    }

    /// <summary>
    /// Returns the caller's override when it is an absolute http(s) URL; otherwise the tenant's
    /// configured <c>PostLogoutRedirectUri</c>.
    /// </summary>
    private static string ResolveEffectivePostLogoutRedirectUri(ManagedLoginSettings settings, string? postLogoutRedirectUriOverride)
    {
        // An override that is blank or not absolute http(s) is dropped silently. The configured
        // value is used instead, and it may itself be empty.
        if (postLogoutRedirectUriOverride != null)
        {
            var trimmedOverride = postLogoutRedirectUriOverride.Trim();
            if (trimmedOverride.Length > 0 && TryCreateAbsoluteUri(trimmedOverride, out _))
                return trimmedOverride;
        }

        return settings.PostLogoutRedirectUri;
    }

    private static string? ResolveInnerLogoutUri(
        ManagedLoginSettings settings,
        string rpLogoutPoint,
        string? postLogoutRedirectUriOverride)
    {
        // Any non-blank override lands here, even one the resolver above rejected; rpLogoutPoint
        // is then the configured PostLogoutRedirectUri. IdpPostLogoutRedirectUri is therefore used
        // only when no override is given.
        if (!string.IsNullOrWhiteSpace(postLogoutRedirectUriOverride))
            return rpLogoutPoint;

        if (TryCreateAbsoluteUri(settings.IdpPostLogoutRedirectUri, out var idpPostLogoutUri))
            return idpPostLogoutUri.AbsoluteUri;

        if (TryCreateAbsoluteUri(rpLogoutPoint, out var rpLogoutUri))
            return rpLogoutUri.AbsoluteUri;

        return null;
    }

    private static string? BuildLogoutUrlCore(string baseDomain, string clientId, string logoutUri)
    {
        if (string.IsNullOrWhiteSpace(clientId))
            return null;
        if (!TryCreateAbsoluteUri(baseDomain, out var normalizedBaseDomain))
            return null;
        if (!TryCreateAbsoluteUri(logoutUri, out var normalizedLogoutUri))
            return null;

        // Relative resolution replaces the last path segment of the base. A bare host becomes
        // host/logout, while a base ending in a path segment without a slash loses that segment.
        var uriBuilder = new UriBuilder(new Uri(normalizedBaseDomain, "logout"));
        var logoutParams = new Dictionary<string, string>
        {
            ["client_id"] = clientId,
            ["logout_uri"] = normalizedLogoutUri.AbsoluteUri,
        };

        // Every key and value is data-escaped, so a nested logout URL travels as one value with
        // its own '&' and '=' encoded.
        uriBuilder.Query = FormatQueryString(logoutParams);
        return uriBuilder.Uri.AbsoluteUri;
    }

    private static bool TryCreateAbsoluteUri(string uri, out Uri result)
    {
        // Only http and https count; null, relative or other-scheme input fails. Keep this in step
        // with ManagedLoginSettings.HasValidAbsoluteUri so the settings flags and the builders
        // agree.
        if (Uri.TryCreate(uri, UriKind.Absolute, out var absoluteUri) &&
            (string.Equals(absoluteUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(absoluteUri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)))
        {
            result = absoluteUri;
            return true;
        }

        result = null!;
        return false;
    }

    private static string FormatQueryString(IReadOnlyDictionary<string, string> parameters)
    {
        var queryParts = new List<string>();

        foreach (var parameter in parameters)
            queryParts.Add(Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty));

        return string.Join("&", queryParts);
    }
}
