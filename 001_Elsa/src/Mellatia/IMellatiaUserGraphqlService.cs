/*
 * Declares a disposable service that requests the current authenticated user, cancellably. Per its
 * docs, an auth failure, a missing organization and other errors each surface as different
 * exception types.
 */
using Elsa.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Mellatia;

public interface IMellatiaUserGraphqlService : System.IDisposable
{
    /// <summary>
    /// 認証済みユーザー情報を取得する。
    /// </summary>
    /// <exception cref="System.UnauthorizedAccessException">認証失敗（401/403）</exception>
    /// <exception cref="System.InvalidOperationException">認証済みだが、所属組織が返却されなかった場合</exception>
    /// <exception cref="System.Exception">その他のエラー</exception>
    Task<MellatiaViewer?> RequestCurrentUserAsync(CancellationToken cancellationToken);
}
