/*
 * Assembles a Cognito-based authentication stack in its constructor and forwards most
 * IAuthenticationService calls to a single AuthenticationValidator. The constructor builds each
 * part in order: token storage, token provider, Cognito client, signin service, token manager,
 * token monitor and finally the validator. The storage, provider and manager instances are shared
 * across the parts that receive them. Logout first awaits the validator's logout. In managed-login
 * mode it then starts a background browser flow that ends the hosted login session, either in one
 * relying-party step or in a relying-party step followed by an IdP step. Errors from that
 * background flow are never returned to the caller.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Authentication;
using Elsa.Authentication.Cognito.Signin;
using Elsa.Authentication.Storage;
using Elsa.AutoUpdate.Client;
using Elsa.Configuration;
using Elsa.Lib;
using Elsa.Parameters.Monitoring;
using Elsa.Services.Dispatcher;
using R3;

// ReSharper disable once CheckNamespace

namespace Elsa.Authentication.Cognito;

public class CognitoAuthenticationService : IAuthenticationService
{
    private readonly AuthenticationValidator _authenticationValidator;
    private readonly ICognitoClient _cognitoClient;
    private readonly Elsa.Authentication.Cognito.Signin.ManagedLoginSettings _managedLoginSettings;
    private readonly ITokenStorage _tokenStorage;
    private readonly TimeProvider _timeProvider;
    private readonly ITokenManager _tokenManager;
    private readonly TokenMonitor _tokenMonitor;
    private readonly ITokenProvider _tokenProvider;
    private readonly bool _useManagedLogin;

    public CognitoAuthenticationService(
        string clientId,
        string region,
        ExceptionCatcher exceptionCatcher,
        AddinDispatcherService addinDispatcherService,
        IMonitoringParameters monitoringParameters,
        AutoUpdateClient onlineUpdateClient,
        bool isDebugMode,
        Func<bool> getIsOfflineMode,
        Elsa.Authentication.Cognito.Signin.ManagedLoginSettings managedLoginSettings,
        bool useManagedLogin)
    {
        // The settings are required even when useManagedLogin is false, because the null check
        // runs before the flag is read.
        _managedLoginSettings = managedLoginSettings ?? throw new ArgumentNullException(nameof(managedLoginSettings));
        _useManagedLogin = useManagedLogin;
        _timeProvider = TimeProvider.System;

        // TokenStorage
        var encryptionKey = FeatureConfiguration.MellatiaAuthentication
            ? "REPLACE_WITH_TOKEN_STORAGE_KEY_MELLATIA"
            : "REPLACE_WITH_TOKEN_STORAGE_KEY";
        // The encryption key depends only on FeatureConfiguration.MellatiaAuthentication, and the
        // provider reads through this same storage instance.
        _tokenStorage = MellatiaTokenDpapiFileStorage.CreateForCurrentUser(encryptionKey);
        _tokenProvider = new TokenProvider(_tokenStorage);

        // CognitoClient：Managed Login 模式下 ClientId 必须使用 AppClient 而非 user pool client
        var effectiveClientId = useManagedLogin ? _managedLoginSettings.ClientId : clientId;
        // A hosted-login domain is passed only in managed-login mode; the plain flow gives the
        // client null.
        var cognitoDomain = useManagedLogin ? _managedLoginSettings.Domain : null;
        _cognitoClient = new CognitoClient(effectiveClientId, region, cognitoDomain);

        // Signin Service
        ISigninService signinService = useManagedLogin
            ? new ManagedLoginSigninService(_managedLoginSettings)
            : new SigninService(exceptionCatcher);
        // The manager gets the same storage, provider and client instances that are held in the
        // fields, so its work is visible through _tokenProvider.
        ITokenManager innerTokenManager = new TokenManager(onlineUpdateClient, _tokenStorage, _tokenProvider, _cognitoClient, signinService);
        // The offline-switchable wrapper is used only when debug mode is on and a delegate is
        // supplied; otherwise the manager is used directly.
        if (isDebugMode && getIsOfflineMode != null)
        {
            _tokenManager = new SwitchableTokenManager(innerTokenManager, getIsOfflineMode);
        }
        else
        {
            _tokenManager = innerTokenManager;
        }

        // The monitor and validator receive the possibly wrapped manager, so offline switching
        // also applies to them.
        _tokenMonitor = new TokenMonitor(_tokenProvider, _tokenManager, _timeProvider, monitoringParameters);

        _authenticationValidator = new AuthenticationValidator(_tokenManager, _tokenProvider, addinDispatcherService, _tokenMonitor, _timeProvider, monitoringParameters);
    }
    
    public Observable<Unit> NotAuthenticatedSubject => _authenticationValidator.NotAuthenticatedSubject;   

    public ITokenProvider GetTokenProvider() => _tokenProvider;

    public Task<bool> StartAuthCheckAsync() => _authenticationValidator.StartAuthCheckAsync();

    public void CancelAuthentication() => _authenticationValidator.CancelAuthentication();

    public Task<IAuthTokenInfo?> TryGetValidTokenAsync(CancellationToken cancellationToken)
    {
        return _authenticationValidator.TryGetValidTokenAsync(cancellationToken);
    }

    /// <summary>
    /// Logout can return before the browser session is ended, because the IdP step runs as a
    /// detached task.
    /// </summary>
    public async Task Logout()
    {
        await _authenticationValidator.Logout();
        TriggerIdpLogoutSession();
    }

    private void TriggerIdpLogoutSession()
    {
        if (!_useManagedLogin)
        {
            return;
        }

        // The task is discarded, so every exception must be caught inside the lambda.
        _ = Task.Run(async () =>
        {
            // flowHint is used both as a gate (blank means skip the browser flow entirely) and as
            // the fallback URL opened in the catch block.
            var flowHint = ManagedLoginLogoutUrlBuilder.TryBuild(_managedLoginSettings, postLogoutRedirectUriOverride: null);
            if (string.IsNullOrWhiteSpace(flowHint))
            {
                return;
            }

            // The flag records whether any browser window was launched, so the fallback does not
            // open a second one.
            var browserOpened = false;
            try
            {
                void MarkBrowserOpened() => browserOpened = true;
                // Builds the relying-party logout URL from the redirect URI it is given and opens
                // it with the shell's default handler; a blank URL is turned into an exception.
                Task OpenRelyingPartyLogoutAsync(string redirectUri)
                {
                    var url = ManagedLoginLogoutUrlBuilder.TryBuildRpLogoutUrl(_managedLoginSettings, redirectUri);
                    if (url == null || url.Trim().Length == 0)
                    {
                        throw new SigninException("Managed Login RP 会话登出 URL 为空。");
                    }

                    Process.Start(new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
                    browserOpened = true;
                    return Task.CompletedTask;
                }

                // With full IdP logout configuration, the two-stage flow runs; otherwise a single
                // loopback receiver handles only the relying-party logout.
                if (_managedLoginSettings.HasIdpLogoutConfiguration)
                {
                    await RunLogoutFlowWithIdpAfterRpAsync(MarkBrowserOpened);
                }
                else
                {
                    var receiver = new LoopbackCallbackReceiver(_managedLoginSettings.RedirectPorts, _managedLoginSettings.Timeout);
                    await receiver.ReceiveCompletionAsync(
                        OpenRelyingPartyLogoutAsync,
                        okMessage: "登出已完成。你可以关闭此窗口。",
                        failMessage: "登出出错。你可以关闭此窗口。");
                }
            }
            catch (Exception)
            {
                // The fallback runs only in the single-stage case and only when nothing was
                // opened; in the IdP case failures are dropped, and errors from the fallback
                // launch itself are ignored.
                if (!browserOpened && !_managedLoginSettings.HasIdpLogoutConfiguration)
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = flowHint,
                            UseShellExecute = true,
                        });
                    }
                    catch (Exception) { }
                }
            }
        });
    }

    /// <summary>
    /// Chains two loopback receivers that share one cancellation source. The first receiver's
    /// callback only builds the IdP logout URL and publishes it through a TaskCompletionSource. The
    /// second receiver receives that URL as its hand-off and its callback opens the relying-party
    /// logout in the browser.
    /// </summary>
    private async Task RunLogoutFlowWithIdpAfterRpAsync(Action markBrowserOpened)
    {
        using var cancel = new CancellationTokenSource();
        // Continuations run asynchronously so that TrySetResult inside the receiver callback does
        // not run the awaiting code inline on the receiver's stack.
        var idpLogoutUrlReady = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        Task OpenIdpLogoutAsync(string redirectUri)
        {
            var idpUrl = ManagedLoginLogoutUrlBuilder.TryBuildIdpLogoutUrl(_managedLoginSettings, redirectUri);
            if (idpUrl == null || idpUrl.Trim().Length == 0)
            {
                var ex = new SigninException("RP 已登出。未配置完整的 IdP 三元组，已跳过 IdP 登出。可在 appsettings 选用 RelyingPartyOnly 以免该提示。");
                // The exception is set on the completion source before being thrown, so the await
                // on idpLogoutUrlReady fails instead of waiting forever.
                idpLogoutUrlReady.TrySetException(ex);
                throw ex;
            }

            idpLogoutUrlReady.TrySetResult(idpUrl);
            return Task.CompletedTask;
        }

        Task OpenRelyingPartyLogoutAsync(string redirectUri)
        {
            var url = ManagedLoginLogoutUrlBuilder.TryBuildRpLogoutUrl(_managedLoginSettings, redirectUri);
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new SigninException("Managed Login RP 会话登出 URL 为空。");
            }

            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
            // Reports the launch to the caller's browserOpened flag.
            markBrowserOpened();

            return Task.CompletedTask;
        }

        // The task is declared outside the try block so the catch block can still drain it.
        Task? rpSignTask = null;
        try
        {
            var rp = new LoopbackCallbackReceiver(_managedLoginSettings.RedirectPorts, _managedLoginSettings.Timeout);
            // Not awaited here: the first receiver keeps running while the method waits for the
            // IdP URL.
            rpSignTask = rp.ReceiveCompletionAsync(
                OpenIdpLogoutAsync,
                okMessage: "RP 已登出，正在前往 IdP 结束会话…（请稍候）",
                failMessage: "RP 登出出错。你可以关闭此窗口。",
                cancel.Token,
                bindAllAddresses: false);

            var idpIdpSignOutUrl = await idpLogoutUrlReady.Task.ConfigureAwait(false);

            var idpReceiver = new LoopbackCallbackReceiver(_managedLoginSettings.RedirectPorts, _managedLoginSettings.Timeout);
            await idpReceiver.ReceiveCompletionAsync(
                OpenRelyingPartyLogoutAsync,
                okMessage: "登出已完成。你可以关闭此窗口。",
                failMessage: "IdP 会话结束出错。你可以关闭此窗口。",
                cancel.Token,
                bindAllAddresses: false,
                idpSignOutHandoffUrl: idpIdpSignOutUrl);

            // The first receiver is awaited last so its outcome is observed after the second stage
            // completes.
            await rpSignTask.ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Cancelling stops whichever receiver is still listening. The first task is then
            // awaited and its exception discarded, so the original exception is the one that is
            // rethrown.
            cancel.Cancel();
            if (rpSignTask != null)
            {
                try
                {
                    await rpSignTask;
                }
                catch
                {
                }
            }

            throw;
        }
    }

    /// <summary>
    /// Forwards to the validator.
    /// </summary>
    public Task<bool> TryRefreshTokenAsync(CancellationToken cancellationToken)
    {
        return _authenticationValidator.TryRefreshTokenAsync(cancellationToken);
    }

    public Task<IAuthTokenInfo?> TrySigninAsync(CancellationToken cancellationToken)
    {
        return _authenticationValidator.TrySigninAsync(cancellationToken);
    }

    public void ClearToken() => _authenticationValidator.ClearToken();

    /// <summary>
    /// Returns the system clock, the same instance given to the monitor and validator.
    /// </summary>
    public TimeProvider GetTimeProvider() => _timeProvider;

    public void Dispose()
    {
        // Only the validator is disposed; the monitor and manager are handed to it but are not
        // disposed here.
        _authenticationValidator?.Dispose();
    }
}
