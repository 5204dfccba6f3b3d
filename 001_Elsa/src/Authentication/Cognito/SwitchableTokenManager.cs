/*
 * Wraps another token manager and refuses refresh and sign-in whenever the supplied offline check
 * returns true; otherwise it forwards the call to the wrapped instance. The offline check runs
 * again on every refresh and sign-in, so switching modes takes effect without rebuilding the
 * object. After each forwarded refresh, the wrapped manager's failure reason is copied here, so
 * callers see the same LastRefreshFailureReason either way.
 */
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Elsa.Authentication.Cognito;

[AutoInterface]
public class SwitchableTokenManager(ITokenManager inner, Func<bool> isOfflineMode) : ITokenManager
{
    public TokenRefreshFailureReason LastRefreshFailureReason { get; private set; }

    public Task<bool> TryRefreshTokenAsync(CancellationToken cancellationToken)
    {
        if (isOfflineMode())
        {
            // Offline refusal is reported as Unknown rather than Expired, so TokenMonitor does not
            // clear the stored token and moves on to its session-expiry check instead.
            LastRefreshFailureReason = TokenRefreshFailureReason.Unknown;
            return Task.FromResult(false);
        }

        return TryRefreshInnerTokenAsync(cancellationToken);
    }

    public async Task<bool> SignIn(CancellationToken cancellationToken)
    {
        // If I'm offline, don't bother signing in. Can't authenticate while offline anyway, so notify the user and move on.
        if (isOfflineMode())
        {
            MessageBox.Show(
                messageBoxText: "You cannot authenticate while in offline mode. Please connect to the internet and try again.",
                caption: "Unable to sign in",
                button: MessageBoxButton.OK,
                icon: MessageBoxImage.Warning);

            return false;
        }

        return await inner.SignIn(cancellationToken);
    }

    public void ClearToken()
    {
        inner.ClearToken();
    }
    public void Dispose()
    {
        inner.Dispose();
    }

    private async Task<bool> TryRefreshInnerTokenAsync(CancellationToken cancellationToken)
    {
        var result = await inner.TryRefreshTokenAsync(cancellationToken);
        LastRefreshFailureReason = inner.LastRefreshFailureReason;
        return result;
    }
}
