/*
 * Declares the contracts for Cognito sign-in state. IAuthenticationValidator covers starting the
 * auth check, getting or refreshing a token, signing in, logging out, cancelling and clearing the
 * stored token. It also exposes a stream that signals when authentication is lost.
 * IAuthenticationService adds access to the clock and the token source.
 */
using Elsa.Lib;
using Microsoft.Extensions.Logging;
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;
using DisposableBag = System.Collections.Generic.List<System.IDisposable>;

namespace Elsa.Authentication.Cognito;

public interface IAuthenticationService : IAuthenticationValidator
{
    /// <summary>
    /// IAuthTokenInfo.IsValid needs a TimeProvider, and this method can supply it.
    /// </summary>
    TimeProvider GetTimeProvider();
    /// <summary>
    /// The provider's GetAuthTokenInfo result is nullable, so callers must handle having no token
    /// info.
    /// </summary>
    ITokenProvider GetTokenProvider();
}

public interface IAuthenticationValidator : IDisposable
{
    /// <summary>
    /// 認証が切れた際に、TokenInfoがnullになったタイミングを通知するためのSubject
    /// Note: R3の場合、通知タイミングの調整はここでは行わないこと
    /// </summary>
    Observable<Unit> NotAuthenticatedSubject { get; }
    /// <summary>
    /// 認証状態の監視を開始する
    /// </summary>
    /// <returns>監視開始成功ならtrue、失敗ならfalse</returns>
    Task<bool> StartAuthCheckAsync();
    void CancelAuthentication();
    /// <summary>
    /// 認証に成功していればAccess Tokenを取得する
    /// リフレッシュが必要な場合は、リフレッシュを試みる
    /// </summary>
    /// <returns>Access Token。認証要求後も取得できなかった場合はnullを返す</returns>
    Task<IAuthTokenInfo?> TryGetValidTokenAsync(CancellationToken cancellationToken);
    /// <summary>
    /// 認証情報を削除し、認証中の状態を解除する
    /// </summary>
    Task Logout();

    /// <summary>
    /// アクセストークンを再取得する
    /// </summary>
    /// <returns>取得結果。リフレッシュトークン不足等の理由でサインインが必要な場合はFalseを返す</returns>
    Task<bool> TryRefreshTokenAsync(CancellationToken cancellationToken);
    /// <summary>
    /// サインインを試みる。サインイン状態にできなかった場合はnullを返す。
    /// またブラウザが開けなかった等の理由でAuthSyncStateをRequestMainにできなかった場合は、Resultにnullを返す。
    /// </summary>
    Task<IAuthTokenInfo?> TrySigninAsync(CancellationToken cancellationToken);

    /// <summary>
    /// 認証情報を保存したストレージからトークンを削除する
    /// </summary>
    void ClearToken();

}
