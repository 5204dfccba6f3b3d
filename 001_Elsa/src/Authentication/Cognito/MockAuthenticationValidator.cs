/*
 * Implements IAuthenticationValidator with fixed results. Checks and refreshes report success,
 * signin and token requests return an AuthTokenInfo built from cognitoTokens, and logout, cancel,
 * clear and dispose do nothing.
 */
using Elsa.Authentication;
using R3;

namespace Elsa.Authentication.Cognito;

using System.Threading;
using System.Threading.Tasks;
using R3;

public class MockAuthenticationValidator : IAuthenticationValidator
{
    /// <summary>
    /// Observable.Empty completes at once without emitting, so subscribers never get a
    /// not-authenticated signal and there is nothing to dispose.
    /// </summary>
    private readonly Observable<Unit> _subject = Observable.Empty<Unit>();
    public Observable<Unit> NotAuthenticatedSubject => _subject;

    public Task<bool> StartAuthCheckAsync()
    {
        return Task.FromResult(true);
    }

    /// <inheritdoc />
    public void CancelAuthentication()
    {
        // Mock实现中无需操作
    }

    public Task<IAuthTokenInfo?> TryGetValidTokenAsync(CancellationToken cancellationToken)
    {
        // A new token object is built on each call, matching TrySigninAsync.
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

    /// <inheritdoc />
    public Task<IAuthTokenInfo?> TrySigninAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult((IAuthTokenInfo?)new AuthTokenInfo(accessToken: cognitoTokens.AccessToken, idToken: cognitoTokens.IdToken, refreshToken: cognitoTokens.RefreshToken));
    }

    /// <inheritdoc />
    public void ClearToken()
    {

    }

    /// <inheritdoc />
    public void Dispose()
    {
        
    }
}
