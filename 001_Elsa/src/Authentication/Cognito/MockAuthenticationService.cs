/*
 * Implements IAuthenticationService with fixed results and no network or storage. Checks and
 * refreshes always report success. Signin, valid-token requests and the token provider each return
 * a new AuthTokenInfo built from the access, ID and refresh tokens of cognitoTokens. Logout,
 * cancel and clear do nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Authentication;
using R3;

namespace Elsa.Authentication.Cognito;

public class MockAuthenticationService : IAuthenticationService
{
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Nothing in this class calls OnNext, so subscribers never see a not-authenticated event; the
    /// subject is disposed in Dispose.
    /// </summary>
    private readonly Subject<Unit> _subject = new();
    public Observable<Unit> NotAuthenticatedSubject => _subject;

    public MockAuthenticationService()
    {
        _timeProvider = TimeProvider.System;
    }

    public Task<bool> StartAuthCheckAsync()
    {
        return Task.FromResult(true);
    }

    /// <inheritdoc />
    public void CancelAuthentication()
    {
        // Mock 实现中无需操作
    }

    public Task<IAuthTokenInfo?> TryGetValidTokenAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult((IAuthTokenInfo?)new AuthTokenInfo(accessToken: cognitoTokens.AccessToken, idToken: cognitoTokens.IdToken, refreshToken: cognitoTokens.RefreshToken));
    }


    public Task Logout()
    {
        return Task.CompletedTask;
    }

    public Task<bool> TryRefreshTokenAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }

    public TimeProvider GetTimeProvider() => _timeProvider;
    /// <summary>
    /// Gives the same token shape as TryGetValidTokenAsync, and a new AuthTokenInfo is built on
    /// every call.
    /// </summary>
    class MockTokenProvider : ITokenProvider
    {
        public IAuthTokenInfo? GetAuthTokenInfo()
        {
            return new AuthTokenInfo(accessToken: cognitoTokens.AccessToken, idToken: cognitoTokens.IdToken, refreshToken: cognitoTokens.RefreshToken);
        }
    }

    public ITokenProvider GetTokenProvider()
    {
        // A new provider instance is returned on each call rather than a shared one.
        return new MockTokenProvider();
    }

    public void ClearToken()
    {
        // Mock 实现中无需操作
    }

    public void Dispose()
    {
        _subject.Dispose();
    }

    /// <inheritdoc />
    public Task<IAuthTokenInfo?> TrySigninAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult((IAuthTokenInfo?)new AuthTokenInfo(accessToken: cognitoTokens.AccessToken, idToken: cognitoTokens.IdToken, refreshToken: cognitoTokens.RefreshToken));
    }
}
