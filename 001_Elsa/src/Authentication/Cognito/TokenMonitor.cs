/*
 * Runs a background loop that asks the token manager to refresh the token at a fixed interval and
 * signals NotAuthenticatedSubject when the session can no longer be kept. The loop ends on
 * cancellation, when the refresh token is reported expired, or when the stored token's issue time
 * plus the configured authentication period has passed. StartMonitoringAsync creates a linked
 * cancellation source, which CancelMonitoring cancels, disposes and clears. The injected
 * TimeProvider supplies both the clock and the waits.
 */
using Elsa.Logging;
using Elsa.Parameters.Monitoring;
using Microsoft.Extensions.Logging;
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Authentication.Cognito;

[AutoInterface]
public class TokenMonitor(
    ITokenProvider tokenProvider,
    ITokenManager tokenManager,
    TimeProvider timeProvider,
    IMonitoringParameters monitoringParameters) : ITokenMonitor
{
    /// <summary>
    /// Linked to the caller's token, so either the caller or CancelMonitoring can stop the loop;
    /// null before monitoring starts and after it is cancelled.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private ILogger? _logger;
    private ILogger? Logger => _logger ??= ElsaLogger.Instance.CreateLogger<TokenMonitor>();

    public Subject<Unit> NotAuthenticatedSubject { get; } = new();

    public Task StartMonitoringAsync(CancellationToken cancellationToken)
    {
        _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The returned task completes only when the loop breaks, through cancellation or one of
        // the not-authenticated exits.
        return TokenRefreshLoop(_cancellationTokenSource.Token);
    }

    public void CancelMonitoring()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = null;
    }

    private TimeSpan? GetAuthenticationTimeRemaining()
    {
        var utcNow = timeProvider.GetUtcNow();
        var issuedAt = tokenProvider.GetAuthTokenInfo()?.IssuedAt;
        // Expiry counts from the stored token's IssuedAt: a token issued at 08:00 with an 8-hour
        // period expires at 16:00, so at 15:30 the remaining time is 30 minutes. With no stored
        // token, null propagates through both steps and the result is null.
        var tokenExpirationDateTime = issuedAt?.Add(monitoringParameters.AuthenticationExpirationPeriod);
        var timeRemaining = tokenExpirationDateTime - utcNow.UtcDateTime;
        return timeRemaining;
    }

    private TimeSpan MinTime(TimeSpan a, TimeSpan b)
    {
        if (a < b)
            return a;
        return b;
    }

    private async Task TokenRefreshLoop(CancellationToken cancellationToken)
    {
        while (true)
        {
            try
            {
                Logger?.LogDebug("Attempting to refresh the access token...IsCancellationRequested:{isRequested}", cancellationToken.IsCancellationRequested);
                var refreshSucceeded = await tokenManager.TryRefreshTokenAsync(cancellationToken).ConfigureAwait(false);

                if (refreshSucceeded)
                {
                    Logger?.LogInformation("Token refreshed successfully.");
                }
                else
                {
                    var reason = tokenManager.LastRefreshFailureReason;
                    Logger?.LogInformation($"Token refresh failed: {reason}");
                    // Only Expired ends the loop here; other failures, such as MissingRefreshToken
                    // or Unknown, fall through to the session check and are retried after the
                    // interval.
                    if (reason == TokenRefreshFailureReason.Expired)
                    {
                        Logger?.LogInformation("Refresh token has expired.");
                        // The dead token is cleared before subscribers are notified, so a handler
                        // that reads storage finds no token.
                        tokenManager.ClearToken();
                        NotAuthenticatedSubject.OnNext(Unit.Default);
                        break;
                    }
                }

                var tokenExpirationRemaining = GetAuthenticationTimeRemaining();
                // This check runs even after a successful refresh. Null means no token is stored,
                // and a negative value means the authentication period has passed; either case
                // notifies subscribers and stops the loop.
                if (tokenExpirationRemaining is null || tokenExpirationRemaining < TimeSpan.Zero)
                {
                    Logger?.LogInformation($"Session has expired.");
                    NotAuthenticatedSubject.OnNext(Unit.Default);
                    break;
                }

                Logger?.LogDebug("Waiting {TokenRefreshInterval} before checking again...IsCancellationRequested:{isRequested}", monitoringParameters.TokenRefreshInterval, cancellationToken.IsCancellationRequested);
                // Cancellation during this wait throws OperationCanceledException, which the first
                // catch below handles by leaving the loop.
                await timeProvider.Delay(monitoringParameters.TokenRefreshInterval, cancellationToken).ConfigureAwait(false);
                Logger?.LogDebug("Wait completed. Attempting to refresh access token...");


            }
            catch (OperationCanceledException)
            {
                Logger?.LogDebug("Token Refresh Loop canceled");
                break;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and the loop waits for the interval before it
                // tries again.
                Logger?.LogDebug(ex, "Exception occurred while refreshing access token. {message}", ex.Message);
                try
                {
                    // This back-off wait has its own guard because cancellation here would
                    // otherwise escape the sibling catch and fault the returned task.
                    await timeProvider.Delay(monitoringParameters.TokenRefreshInterval, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    Logger?.LogDebug("Token Refresh Loop canceled");
                    break;
                }
            }
        }
    }
}
