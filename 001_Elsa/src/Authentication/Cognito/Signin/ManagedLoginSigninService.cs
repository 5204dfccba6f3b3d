/*
 * Runs a Cognito Managed Login browser sign-in and returns the validated tokens. SigninAsync
 * creates a PKCE pair, state and nonce, then has the loopback receiver open the authorize page in
 * the OS browser, either directly or after a locale-cookie priming page, and waits for the
 * callback. It then checks state, exchanges the code with the matching verifier, requires a
 * refresh token and validates the ID token against the nonce. Only one attempt is live at a time:
 * each call links a new cancellation source to the caller's token, stores it under syncRoot and
 * cancels whichever attempt it replaces.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Elsa.Logging;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Cognito Managed Login のブラウザ認証・認可コード交換を行う <see cref="ISigninService"/>。
/// OS ブラウザ起動、PKCE 生成、ローカルコールバック待受、token エンドポイント交換、ID トークン検証を行い、
/// 結果を <see cref="AuthTokenInfo"/> として返す。
/// </summary>
public sealed class ManagedLoginSigninService : ISigninService, IDisposable
{
    /// <summary>
    /// Used as given, or built in the constructor from settings.RedirectPorts and settings.Timeout.
    /// </summary>
    private readonly LoopbackCallbackReceiver callbackReceiver;
    private readonly IJwtValidationService jwtValidationService;
    private readonly OAuthTokenClient oauthTokenClient;
    private readonly Action<string> openBrowser;
    private readonly ManagedLoginSettings settings;
    /// <summary>
    /// Guards currentAttemptCancellation, which BeginAttempt, CompleteAttempt and Dispose all read
    /// and swap.
    /// </summary>
    private readonly object syncRoot = new();
    /// <summary>
    /// Source of the running attempt, or null when none is running; the attempt's own finally block
    /// disposes it, not the code that cancels it.
    /// </summary>
    private CancellationTokenSource? currentAttemptCancellation;
    /// <summary>
    /// Created lazily by getLogger on first use and then reused.
    /// </summary>
    private ILogger? logger;

    /// <summary>
    /// サインインサービスを初期化します。
    /// </summary>
    /// <param name="settings">サインインに必要な環境設定。</param>
    /// <param name="oauthTokenClient">OAuth 2.0 トークンエンドポイントクライアントのオーバーライド。</param>
    /// <param name="callbackReceiver">ローカルコールバック受信サーバーのオーバーライド。</param>
    /// <param name="jwtValidationService">JWT バリデーションサービスのオーバーライド。</param>
    /// <param name="openBrowser">ブラウザを起動するためのオーバーライド関数。</param>
    /// <exception cref="ArgumentNullException">settings が null の場合。</exception>
    public ManagedLoginSigninService(
        ManagedLoginSettings settings,
        OAuthTokenClient? oauthTokenClient = null,
        LoopbackCallbackReceiver? callbackReceiver = null,
        IJwtValidationService? jwtValidationService = null,
        Action<string>? openBrowser = null)
    {
        // Only settings is null-checked; each other dependency falls back to a default built from
        // settings.
        this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
        this.oauthTokenClient = oauthTokenClient ?? new OAuthTokenClient(settings.Domain, settings.ClientId);
        this.callbackReceiver = callbackReceiver ?? new LoopbackCallbackReceiver(settings.RedirectPorts, settings.Timeout);
        this.jwtValidationService = jwtValidationService ?? new JwtValidationService(settings.Issuer);
        this.openBrowser = openBrowser ?? OpenInDefaultBrowser;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Takes the live attempt out under the lock and cancels it outside, so its SigninAsync
        // ends with OperationCanceledException and disposes its own source.
        CancellationTokenSource? attempt;
        lock (this.syncRoot)
        {
            attempt = this.currentAttemptCancellation;
            this.currentAttemptCancellation = null;
        }

        attempt?.Cancel();
        (this.jwtValidationService as IDisposable)?.Dispose();
        this.oauthTokenClient.Dispose();
    }
    /// <summary>ロガーを取得します。</summary>
    /// <returns>ロガーインスタンス。</returns>
    private ILogger getLogger()
    {
        // Caches the logger in the field on first call; later calls return the same instance.
        return this.logger ??= ElsaLogger.Instance.CreateLogger<ManagedLoginSigninService>();
    }
    /// <inheritdoc />
    public async Task<AuthTokenInfo?> SigninAsync(CancellationToken cancellationToken)
    {
        // Must run first, so a sign-in already in flight is cancelled before this one opens a
        // browser or takes the callback.
        CancellationTokenSource attemptCancellation = this.BeginAttempt(cancellationToken);
        try
        {
            // From here on every await observes both the caller's token and the cancellation
            // raised when a newer attempt supersedes this one.
            cancellationToken = attemptCancellation.Token;
            if (!this.settings.IsConfigured)
            {
                this.getLogger()?.LogWarning("[Cognito][TokenRefresh] Managed Login の環境設定が不足しているため、サインインを中断");
                throw new SigninException("サインインに必要な設定が不足しています。");
            }

            this.getLogger()?.LogInformation("[Cognito][TokenRefresh] ローカルコールバック待受開始。PrimeLocaleCookie={Priming} Ports={Ports}", this.settings.ShouldPrimeLocaleCookie, string.Join(",", this.settings.RedirectPorts));
            // The verifier stays local and is sent only to the token endpoint; only the challenge
            // goes into the authorize URL.
            var (codeVerifier, codeChallenge) = PkceUtil.CreatePkcePair();
            var state = PkceUtil.CreateRandomValue(32);
            var nonce = PkceUtil.CreateRandomValue(32);
            LoopbackCallbackResult callbackResult;
            if (this.settings.ShouldPrimeLocaleCookie)
            {
                callbackResult = await this.ReceiveCallbackWithLocaleCookiePrimingAsync(state, nonce, codeChallenge, cancellationToken);
            }
            else
            {
                // The callback receives the loopback redirect URI chosen by the receiver, so the
                // authorize URL is built only after a port is known.
                callbackResult = await this.callbackReceiver.ReceiveCodeAsync(redirectUri =>
                {
                    var authorizeUrl = ManagedLoginAuthorizeUrlBuilder.Build(
                        this.settings,
                        redirectUri,
                        state,
                        nonce,
                        codeChallenge);
                    this.getLogger()?.LogInformation("[Cognito][TokenRefresh] OS ブラウザで認証ページを開く: RedirectUri={RedirectUri}", redirectUri);
                    this.openBrowser(authorizeUrl);
                    return Task.CompletedTask;
                }, cancellationToken);
            }

            // An ordinal mismatch means the callback does not answer this request, so the code is
            // rejected before it is ever exchanged.
            if (!string.Equals(callbackResult.State, state, StringComparison.Ordinal))
            {
                this.getLogger()?.LogWarning("[Cognito][TokenRefresh] OAuth state が一致せず、サインインを中断");
                throw new SigninException("認証応答の検証に失敗しました。");
            }

            this.getLogger()?.LogInformation("[Cognito][TokenRefresh] 認可コード受領。トークン交換開始: RedirectUri={RedirectUri}", callbackResult.RedirectUri);
            // The redirect URI is the one the callback reports, so it matches the URI placed in
            // the authorize URL.
            var tokenResponse = await this.oauthTokenClient.ExchangeCodeAsync(
                callbackResult.Code,
                callbackResult.RedirectUri,
                codeVerifier,
                cancellationToken);

            // Whitespace counts as missing, so a response without a usable refresh token fails the
            // sign-in even though it has an ID token.
            if (string.IsNullOrWhiteSpace(tokenResponse.RefreshToken))
            {
                this.getLogger()?.LogWarning("[Cognito][TokenRefresh] トークン応答に RefreshToken が含まれず、サインインを中断");
                throw new SigninException("継続認証に必要な refresh token を取得できませんでした。");
            }

            // Runs after the exchange and before the result is built, so a token whose nonce does
            // not match the one sent never reaches the caller.
            await this.jwtValidationService.ValidateIdTokenAsync(tokenResponse.IdToken, this.settings.ClientId, nonce, cancellationToken);
            this.getLogger()?.LogInformation("[Cognito][TokenRefresh] サインイン成功。IdToken/AccessToken/RefreshToken を更新");

            return new AuthTokenInfo(tokenResponse.IdToken, tokenResponse.AccessToken, tokenResponse.RefreshToken);
        }
        catch (OperationCanceledException)
        {
            this.getLogger()?.LogInformation("[Cognito][TokenRefresh] サインイン操作がキャンセルされました");
            throw;
        }
        catch (Exception exception)
        {
            this.getLogger()?.LogWarning(exception, "[Cognito][TokenRefresh] サインイン失敗");
            throw;
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the attempt's source is always
            // released.
            this.CompleteAttempt(attemptCancellation);
        }
    }

    /// <summary>
    /// ロケール Cookie 設定ページを OS ブラウザで開き、その後の認証ページへのリダイレクトを経てループバックコールバックを受信します。
    /// </summary>
    /// <param name="state">期待される OAuth 2.0 state。</param>
    /// <param name="nonce">期待される OIDC nonce。</param>
    /// <param name="challenge">PKCE チャレンジ。</param>
    /// <param name="cancellationToken">停止に使うキャンセル。</param>
    /// <returns>受信したコールバックの結果。</returns>
    /// <exception cref="OperationCanceledException">認可要求またはコールバック待受がキャンセルされた場合。</exception>
    /// <exception cref="SigninException">ロケール Cookie 設定用 URL を生成できない場合、または OS ブラウザの起動に失敗した場合。</exception>
    private async Task<LoopbackCallbackResult> ReceiveCallbackWithLocaleCookiePrimingAsync(
        string state,
        string nonce,
        string challenge,
        CancellationToken cancellationToken)
    {
        // The priming request gets its own challenge, state and nonce; its verifier is discarded,
        // and only the main verifier is ever sent to the token endpoint.
        var (_, primingChallenge) = PkceUtil.CreatePkcePair();
        var primingState = PkceUtil.CreateRandomValue(32);
        var primingNonce = PkceUtil.CreateRandomValue(32);
        return await this.callbackReceiver.ReceiveCodeAfterRedirectAsync(redirectUri =>
        {
            // Both URLs use the same redirect URI; the main authorize URL is returned to the
            // receiver rather than opened here.
            var authorizeUrl = ManagedLoginAuthorizeUrlBuilder.Build(
                this.settings,
                redirectUri,
                state,
                nonce,
                challenge);
            var primingUrl = ManagedLoginAuthorizeUrlBuilder.TryBuildLocaleCookiePrimingUrl(
                this.settings,
                redirectUri,
                primingState,
                primingNonce,
                primingChallenge)?.Trim();
            // Trimming first means a whitespace-only result is treated like null, and the
            // exception is raised inside the callback before any browser opens.
            if (string.IsNullOrEmpty(primingUrl))
            {
                throw new SigninException("ロケール設定用の URL を生成できませんでした。");
            }

            this.getLogger()?.LogInformation("[Cognito][TokenRefresh] OS ブラウザでロケール設定ページを開く: RedirectUri={RedirectUri}", redirectUri);
            this.openBrowser(primingUrl!);
            // Unlike the direct path, this callback hands the authorize URL back to
            // ReceiveCodeAfterRedirectAsync.
            return Task.FromResult(authorizeUrl);
        }, cancellationToken);
    }

    /// <summary>
    /// 新しいサインイン試行を開始します。
    /// </summary>
    /// <param name="cancellationToken">既存のキャンセルトークン。</param>
    /// <returns>新しい試行用のキャンセルトークンソース。</returns>
    private CancellationTokenSource BeginAttempt(CancellationToken cancellationToken)
    {
        // Linking means cancelling either the caller's token or this source cancels the attempt.
        var attemptCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        CancellationTokenSource? previousAttempt;
        lock (this.syncRoot)
        {
            previousAttempt = this.currentAttemptCancellation;
            this.currentAttemptCancellation = attemptCancellation;
        }

        // Cancel runs registered callbacks synchronously, so it is called after the lock is
        // released.
        previousAttempt?.Cancel();
        if (previousAttempt is not null)
        {
            this.getLogger()?.LogInformation("[Cognito][TokenRefresh] 既存サインイン試行をキャンセルし、新しい試行で置き換える");
        }

        return attemptCancellation;
    }

    /// <summary>
    /// 現在のサインイン試行を完了としてマークします。
    /// </summary>
    /// <param name="attemptCancellation">完了としてマークするキャンセルトークンソース。</param>
    private void CompleteAttempt(CancellationTokenSource attemptCancellation)
    {
        lock (this.syncRoot)
        {
            // A superseded attempt that finishes late must not clear the newer attempt's source,
            // so the field is cleared only when it still holds this exact instance.
            if (ReferenceEquals(this.currentAttemptCancellation, attemptCancellation))
            {
                this.currentAttemptCancellation = null;
            }
        }

        attemptCancellation.Dispose();
    }

    /// <summary>
    /// OS の既定ブラウザで URL を開きます。
    /// </summary>
    /// <param name="url">開く URL。</param>
    /// <exception cref="SigninException">ブラウザの起動に失敗した場合。</exception>
    private static void OpenInDefaultBrowser(string url)
    {
        try
        {
            // UseShellExecute lets the OS open the URL with its default handler instead of
            // treating it as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true,
            });
        }
        catch (Exception exception)
        {
            // Any launch failure becomes a SigninException with the original kept as the inner
            // exception.
            throw new SigninException("OS の既定ブラウザを起動できませんでした。", exception);
        }
    }
}
