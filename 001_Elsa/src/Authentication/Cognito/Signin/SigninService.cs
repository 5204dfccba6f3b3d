using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Forms.SigninForm;
using Elsa.Lib;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// The sign-in used when Managed Login is off: the add-in's own sign-in window shows the user pool's
/// sign-in page (authorization code with PKCE) at the app settings' <c>CognitoDomain</c> for
/// <c>CognitoClientId</c>. The page sends the code to the redirect address, on 127.0.0.1 at the lowest
/// of <c>CognitoRedirectPorts</c>, which the window takes without loading; the code is then exchanged
/// at the domain's token endpoint. A window closed without a code, or a redirect with an error,
/// signs no one in.
/// </summary>
public sealed class SigninService : ISigninService
{
    private readonly ExceptionCatcher _exceptionCatcher;
    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(SigninService));

    public SigninService(ExceptionCatcher exceptionCatcher)
    {
        _exceptionCatcher = exceptionCatcher;
    }

    /// <inheritdoc />
    /// <remarks>Runs on the add-in's UI thread, which the window belongs to.</remarks>
    public async Task<AuthTokenInfo?> SigninAsync(CancellationToken cancellationToken)
    {
        var settings = ManagedLoginSettings.FromAppSettings(ConfigurationManager.AppSettings);
        var redirectUri = "http://127.0.0.1:" + settings.RedirectPorts.FirstOrDefault() + "/";
        var (codeVerifier, codeChallenge) = PkceUtil.CreatePkcePair();
        var state = PkceUtil.CreateRandomValue(32);
        var authorizeUrl = ManagedLoginAuthorizeUrlBuilder.Build(settings, redirectUri, state, PkceUtil.CreateRandomValue(32), codeChallenge);

        Uri? redirect;
        using (var form = new SigninForm(_exceptionCatcher, authorizeUrl, redirectUri))
        {
            redirect = await form.GetRedirectAsync(cancellationToken);
        }

        cancellationToken.ThrowIfCancellationRequested();
        // Read by hand: under Mono, System.Web's query parser swaps the add-in's settings for a web site's.
        var query = (redirect?.Query ?? string.Empty).TrimStart('?').Split('&')
            .Select(pair => pair.Split(new[] { '=' }, 2))
            .Where(pair => pair.Length == 2)
            .GroupBy(pair => Uri.UnescapeDataString(pair[0]), pair => Uri.UnescapeDataString(pair[1].Replace('+', ' ')))
            .ToDictionary(group => group.Key, group => group.First());
        if (!query.TryGetValue("code", out var code) || code.Length == 0
            || !query.TryGetValue("state", out var returnedState) || returnedState != state)
        {
            _logger.LogInformation("Sign-in ended without a code of this sign-in: {Error}", query.TryGetValue("error", out var error) ? error : "none");
            return null;
        }

        using var tokenClient = new OAuthTokenClient(settings.Domain, settings.ClientId);
        var tokens = await tokenClient.ExchangeCodeAsync(code, redirectUri, codeVerifier, cancellationToken);
        return new AuthTokenInfo(tokens.IdToken, tokens.AccessToken, tokens.RefreshToken ?? string.Empty);
    }
}
