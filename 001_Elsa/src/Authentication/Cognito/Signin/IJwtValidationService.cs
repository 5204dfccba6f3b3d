using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// id_token（JWT）の署名・クレーム検証を担当するサービス。
/// </summary>
public interface IJwtValidationService
{
    /// <summary>
    /// 指定された id_token を検証する。
    /// 検証に失敗した場合は例外をスローする。
    /// </summary>
    /// <param name="idToken">検証対象の id_token（JWT文字列）</param>
    /// <param name="expectedAudience">aud クレームに含まれているべき値</param>
    /// <param name="expectedNonce">nonce クレームにマッチするべき値</param>
    /// <param name="cancellationToken">キャンセレーショントークン</param>
    Task ValidateIdTokenAsync(
        string idToken,
        string expectedAudience,
        string expectedNonce,
        CancellationToken cancellationToken);
}
