using System;
using System.Text.Json.Serialization;

namespace Elsa.Authentication.Cognito;


public interface IAuthTokenInfo
{
    /// <summary>
    /// アクセストークンの有効期限
    /// </summary>
    DateTime? TokenExpiration { get; }
    /// <summary>
    /// トークンが発行された時間
    /// </summary>
    DateTime? IssuedAt { get; }
    /// <summary>
    /// リフレッシュトークン
    /// </summary>
    string RefreshToken { get; }
    /// <summary>
    /// IDトークン
    /// </summary>
    string IdToken { get; }
    /// <summary>
    /// アクセストークン
    /// </summary>
    string AccessToken { get; }
    /// <summary>
    /// Cognito上のユーザー名 cognito:username
    /// </summary>
    string? Username { get; }
    /// <summary>
    /// 当該ユーザーの識別子 sub
    /// </summary>
    string? SubjectId { get; }
    /// <summary>
    /// 当該ユーザーのメールアドレス email
    /// </summary>
    string? Email { get; }

    /// <summary>
    /// The clock is a parameter, so the result depends on the TimeProvider passed in.
    /// TokenExpiration and IssuedAt are both nullable.
    /// </summary>
    bool IsValid(TimeProvider timeProvider);
}
