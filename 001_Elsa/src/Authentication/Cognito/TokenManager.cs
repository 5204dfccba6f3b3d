/*
 * Refreshes, obtains and clears stored authentication tokens. The current token is read through
 * the token provider and renewed through the Cognito client, and the serialized result is written
 * to storage, which the provider reads on its next call. Refresh failures are recorded in
 * LastRefreshFailureReason for callers to inspect after a false result. Sign-in prefers a silent
 * refresh and falls back to the interactive sign-in service.
 */
using Elsa.AutoUpdate.Client;
using Elsa.Authentication.Cognito.Signin;
using Elsa.Authentication.Storage;
using JWT;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using R3;
using Elsa.Parameters.Monitoring;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using Elsa.Logging;

namespace Elsa.Authentication.Cognito;

[AutoInterface]
public class TokenManager(
    AutoUpdateClient fetcher,
    ITokenStorage storage,
    ITokenProvider tokenProvider,
    ICognitoClient cognitoClient,
    ISigninService signinService)
    : ITokenManager
{
    public TokenRefreshFailureReason LastRefreshFailureReason { get; private set; }

    public async Task<bool> TryRefreshTokenAsync(CancellationToken cancellationToken)
    {
        // Reset first so that a reason from an earlier call never survives into this one; each
        // return path below then sets its own value.
        LastRefreshFailureReason = TokenRefreshFailureReason.None;
        var refreshToken = tokenProvider.GetAuthTokenInfo()?.RefreshToken;

        if (refreshToken == null)
        {
            LastRefreshFailureReason = TokenRefreshFailureReason.MissingRefreshToken;
            return false;
        }

        AuthTokenInfo? authResult;
        try
        {
            authResult = await cognitoClient.RefreshTokenAsync(refreshToken, cancellationToken);
        }
        catch (RefreshTokenExpiredException)
        {
            LastRefreshFailureReason = TokenRefreshFailureReason.Expired;
            return false;
        }

        if (authResult == null)
        {
            LastRefreshFailureReason = TokenRefreshFailureReason.Unknown;
            return false;
        }

        // The token is stored in its string form; TokenProvider later reads this string back with
        // AuthTokenInfo.Parse.
        storage.StoreToken(authResult.ToString());
        LastRefreshFailureReason = TokenRefreshFailureReason.None;
        return true;
    }

    public async Task<bool> SignIn(CancellationToken cancellationToken)
    {
        var existingTokenInfo = tokenProvider.GetAuthTokenInfo();

        // A silent refresh is tried first; interactive sign-in runs only when no token is stored,
        // the refresh returns null, or the refresh token has expired.
        if (existingTokenInfo != null)
        {
            AuthTokenInfo? updatedAuthInfo = null;
            try
            {
                // Unlike TryRefreshTokenAsync, an expired refresh token is swallowed here and
                // LastRefreshFailureReason is left untouched, so control falls through to
                // interactive sign-in.
                updatedAuthInfo = await cognitoClient.RefreshTokenAsync(existingTokenInfo.RefreshToken, cancellationToken);
            }
            catch (RefreshTokenExpiredException)
            {
            }
            if (updatedAuthInfo != null)
            {
                var updatedToken = updatedAuthInfo.ToString();
                storage.StoreToken(updatedToken);

                return true;
            }
        }

        // A null result from the sign-in service leaves storage unchanged and makes SignIn return
        // false.
        var authInfo = await signinService.SigninAsync(cancellationToken);
        if (authInfo != null)
        {
            var newToken = authInfo.ToString();
            storage.StoreToken(newToken);

            return true;
        }

        return false;
    }

    public void ClearToken()
    {
        storage.ClearToken();
    }

    public void Dispose()
    {
        // The sign-in service is disposed only if it implements IDisposable; the fetcher is always
        // disposed.
        if (signinService is IDisposable disposable)
            disposable.Dispose();

        fetcher.Dispose();
    }
}
