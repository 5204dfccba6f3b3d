using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Authentication.Cognito;

public interface ITokenManager: IDisposable
{
    /// <summary>
    /// LocalStorage にあるトークンを用いて Access Token を取得できるか試行する
    /// </summary>
    /// <returns>取得できたかどうか</returns>
    Task<bool> TryRefreshTokenAsync(CancellationToken cancellationToken);
    /// <summary>
    /// The interactive counterpart to TryRefreshTokenAsync. Both report success only as a bool.
    /// </summary>
    Task<bool> SignIn(CancellationToken cancellationToken);
    
    /// <summary>
    /// リフレッシュに失敗した理由。None/Unknown 以外は、それぞれ
    /// 「RefreshToken が無い」「期限切れ/判定で弾かれた」などの事象を表す。
    /// </summary>
    TokenRefreshFailureReason LastRefreshFailureReason { get; }

    /// <summary>
    /// LocalStorageからトークンをクリアする
    /// </summary>
    void ClearToken();
}

/// <summary>
/// None means no failure is recorded. Unknown covers failures that are neither a missing refresh
/// token nor expiry.
/// </summary>
public enum TokenRefreshFailureReason
{
    None,
    MissingRefreshToken,
    Expired,
    Unknown,
}
