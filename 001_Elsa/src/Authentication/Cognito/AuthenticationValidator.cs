/*
 * Decides whether the user must sign in again and keeps one background token monitor running for
 * the session. A start call reuses the stored token while its issue time plus the configured
 * expiration period is still ahead; otherwise it clears the token, signs in interactively on the
 * add-in dispatcher and shows a success toast. All paths share one cancellation source and one
 * monitoring task. Before a new monitor starts, the old source is cancelled and the old task
 * awaited. Parameter changes restart the monitor, and logout stops it before clearing the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Forms.Toast;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Parameters.Monitoring;
using Elsa.Services.Dispatcher;
using Elsa.Services.ToastService;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa.Authentication.Cognito;

public class AuthenticationValidator : IAuthenticationValidator, IDisposable
{
    /// <summary>
    /// Static, so every instance shares it; it runs the monitor restart raised by parameter-change
    /// events.
    /// </summary>
    private static readonly ExceptionCatcher ExceptionCatcher = new();

    private readonly IAddinDispatcherService _dispatcherService;

    private readonly IMonitoringParameters _monitoringParameters;

    private readonly TimeProvider _timeProvider;
    private readonly ITokenManager _tokenManager;

    private readonly ITokenMonitor _tokenMonitor;
    private readonly ITokenProvider _tokenProvider;

    /// <summary>
    /// Replaced on each start or restart; cancelling it stops whichever sign-in or monitor
    /// currently holds its token.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private ILogger? _logger;

    private Task? _monitoringTask;

    public AuthenticationValidator(
        ITokenManager tokenManager,
        ITokenProvider tokenProvider,
        IAddinDispatcherService dispatcherService,
        ITokenMonitor tokenMonitor,
        TimeProvider timeProvider,
        IMonitoringParameters monitoringParameters)
    {
        _tokenManager = tokenManager;
        _tokenProvider = tokenProvider;
        _dispatcherService = dispatcherService;
        _tokenMonitor = tokenMonitor;
        _timeProvider = timeProvider;
        _monitoringParameters = monitoringParameters;
        // Removed again in Dispose; without that the parameters object would keep this instance
        // reachable and keep restarting its monitor.
        _monitoringParameters.OnParametersChanged += OnMonitoringParametersChanged;
    }

    /// <summary>
    /// Created on first use and cached in the field.
    /// </summary>
    private ILogger? Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(AuthenticationValidator));

    public Observable<Unit> NotAuthenticatedSubject => _tokenMonitor.NotAuthenticatedSubject;

    public async Task<bool> StartAuthCheckAsync()
    {
        // Awaiting the old monitor before disposing its source lets the monitor observe
        // cancellation while the token is still usable.
        if (_cancellationTokenSource != null)
            Logger?.LogInformation("Cancellation token source is not null");
        _cancellationTokenSource?.Cancel();

        if (_monitoringTask != null)
        {
            await _monitoringTask.ConfigureAwait(false);
            _monitoringTask?.Dispose();
        }

        _cancellationTokenSource?.Dispose();

        var token = _tokenProvider.GetAuthTokenInfo();
        if (token != null)
        {
            var now = _timeProvider.GetUtcNow();
            // A token issued at 10:00 with an 8-hour period expires at 18:00. A check at 17:59
            // skips sign-in; one at 18:00 does not, because the comparison is strict. With no
            // issue time, MinValue forces interactive sign-in.
            DateTimeOffset expiresAt = token.IssuedAt.HasValue
                ? token.IssuedAt.Value.Add(_monitoringParameters.AuthenticationExpirationPeriod)
                : DateTimeOffset.MinValue;

            if (now < expiresAt)
            {
                Logger?.LogInformation("Authentication successful, skipping interactive authentication");

                _cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = _cancellationTokenSource.Token;

                _monitoringTask = Task.Run(() => _tokenMonitor.StartMonitoringAsync(cancellationToken));

                return true;
            }
        }

        Logger?.LogInformation("Starting interactive authentication");

        // The source is stored before signing in, so CancelAuthentication called meanwhile can
        // abort the interactive sign-in.
        _cancellationTokenSource = new CancellationTokenSource();
        var authCancellationToken = _cancellationTokenSource.Token;

        var authResult = await SignInInteractivelyAsync(authCancellationToken);
        if (authResult)
        {
            Logger?.LogInformation("Interactive authentication successful");

            ShowSuccessMessage();

            // The monitor reuses the sign-in token, so one cancel stops both.
            _monitoringTask = Task.Run(() => _tokenMonitor.StartMonitoringAsync(authCancellationToken));

            return true;
        }

        Logger?.LogInformation("Interactive authentication failed");

        return false;
    }

    /// <summary>
    /// Only signals cancellation; the source and task are left for the next start, restart or
    /// Dispose to dispose or replace.
    /// </summary>
    public void CancelAuthentication()
    {
        if (_cancellationTokenSource == null)
        {
            Logger?.LogInformation("CancelAuthentication: cancellation is null");
            return;
        }

        Logger?.LogInformation("Cancellation has been requested for token source");
        _cancellationTokenSource.Cancel();
    }

    /// <summary>
    /// Returns the stored token while it is valid by the time provider. Otherwise it attempts a
    /// refresh and restarts the monitor whatever the refresh result, then returns the re-read token
    /// only when the refresh succeeded, else null.
    /// </summary>
    public async Task<IAuthTokenInfo?> TryGetValidTokenAsync(CancellationToken cancellationToken)
    {
        var token = _tokenProvider.GetAuthTokenInfo();
        if (token != null && token.IsValid(_timeProvider))
        {
            return token;
        }

        var refreshTokenResult = await _tokenManager.TryRefreshTokenAsync(cancellationToken);

        await RestartMonitoringAsync();

        if (refreshTokenResult)
        {
            return _tokenProvider.GetAuthTokenInfo();
        }

        return default;
    }

    /// <summary>
    /// Follows the same cancel, await, replace order as StartAuthCheckAsync, so at most one monitor
    /// is tied to the current source.
    /// </summary>
    private async Task RestartMonitoringAsync()
    {
        _cancellationTokenSource?.Cancel();

        if (_monitoringTask != null)
        {
            await _monitoringTask.ConfigureAwait(false);
        }

        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = new CancellationTokenSource();

        var cancellationToken = _cancellationTokenSource.Token;

        _monitoringTask = Task.Run(() => _tokenMonitor.StartMonitoringAsync(cancellationToken));
    }

    /// <summary>
    /// The monitor is cancelled and awaited first, so it has finished before the token is removed.
    /// </summary>
    public async Task Logout()
    {
        Logger?.LogDebug("Start setting post-logout code...");

        CancelAuthentication();

        if (_monitoringTask != null)
        {
            Logger?.LogDebug("Waiting for monitoring task to complete...");
            await _monitoringTask.ConfigureAwait(false);

            Logger?.LogDebug("Disposing monitoring task...");
        }

        Logger?.LogDebug("Clearing token...");
        _tokenManager.ClearToken();
    }

    public Task<bool> TryRefreshTokenAsync(CancellationToken cancellationToken)
    {
        return _tokenManager.TryRefreshTokenAsync(cancellationToken);
    }

    /// <summary>
    /// After a successful sign-in, TryGetValidTokenAsync returns the new token, or refreshes if it
    /// is already invalid.
    /// </summary>
    public async Task<IAuthTokenInfo?> TrySigninAsync(CancellationToken cancellationToken)
    {
        var signInResult = await SignInInteractivelyAsync(cancellationToken);
        if (!signInResult)
        {
            return default;
        }

        ShowSuccessMessage();

        return await TryGetValidTokenAsync(cancellationToken);
    }

    /// <summary>
    /// Clearing first makes SignIn start with no stored token. Cancellation and any other exception
    /// both yield false and differ only in log level.
    /// </summary>
    private async Task<bool> SignInInteractivelyAsync(CancellationToken cancellationToken)
    {
        try
        {
            Logger?.LogInformation("Interactive signin for cognito is started...");
            _tokenManager.ClearToken();

            return await _dispatcherService.Dispatcher.InvokeAsync(() => _tokenManager.SignIn(cancellationToken));
        }
        catch (OperationCanceledException ex)
        {
            Logger?.LogInformation(ex, "Interactive signin for cognito is cancelled");
            return false;
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, "Error on signin to cognito.");
            return false;
        }
    }

    private void ShowSuccessMessage()
    {
        // Not awaited, so callers continue while the toast is queued on the dispatcher.
        _dispatcherService.Dispatcher.InvokeAsync(DisplayMessage);
    }

    /// <summary>
    /// When there is no app adaptor or active window, the toast is skipped silently. Exceptions are
    /// logged, not rethrown, so a display failure never changes a sign-in result.
    /// </summary>
    private Task DisplayMessage()
    {
        try
        {
            var app = ThisAddIn.GetInstance().GetAppAdaptor();
            if (app == null)
                return Task.CompletedTask;

            var window = app.TryGetActiveWindow();
            if (window is null)
            {
                return Task.CompletedTask;
            }

            var toast = ToastService.GetInstance();
            toast.Show(window, "Authentication successful", ToastKind.Success);
        }
        catch (Exception e)
        {
            Logger?.LogError("Failed to display message: " + e.Message);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// An event handler, so it cannot be awaited by the raiser; ExceptionCatcher handles failures
    /// of the restart.
    /// </summary>
    private async void OnMonitoringParametersChanged(object? sender, EventArgs _)
    {
        await ExceptionCatcher.RunAsync("System Waekup", () => RestartMonitoringAsync(), true, false);
    }

    public void ClearToken()
    {
        _tokenManager.ClearToken();
    }

    /// <summary>
    /// Cancels and disposes the source and unsubscribes from parameter changes. The monitoring task
    /// is disposed only once it completes, through a continuation, and then the token manager is
    /// disposed.
    /// </summary>
    public void Dispose()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();

        _monitoringParameters.OnParametersChanged -= OnMonitoringParametersChanged;

        _monitoringTask?.ContinueWith(x => x.Dispose());
        _tokenManager.Dispose();
    }
}
