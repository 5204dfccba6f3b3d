using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Melsanixの /api/auth/me を呼び出し、認証済みユーザー情報を取得するクライアント。
/// </summary>
public interface IMelsanixLoginUserInfoClient : IDisposable
{
    /// <summary>
    /// Melsanixの /api/auth/me を呼び出し、認証済みユーザー情報を取得する。
    /// </summary>
    /// <exception cref="UnauthorizedAccessException">認証失敗（401/403）</exception>
    /// <exception cref="InvalidOperationException">認証済みだが、所属組織が返却されなかった場合</exception>
    /// <exception cref="System.Exception">その他のエラー</exception>
    Task<MelsanixViewer?> FetchCurrentUserAsync(string idToken, CancellationToken cancellationToken);
}
