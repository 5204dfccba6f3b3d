/*
 * Defines the key record and provider contract: encryption asks for an audience's active key,
 * while decryption looks up the exact key ID saved with a comment, which may be retired.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.TeamComments
{
    /// <summary>チーム鍵の状態（現行/退役済み）。暗号化には現行しか使わないが、復号には退役済みも使える。</summary>
    public enum TeamAudienceKeyStatus
    {
        /// <summary>
        /// Active is 0, so a default-initialized status reads as Active.
        /// </summary>
        Active = 0,
        Retired = 1
    }

    /// <summary>
    /// チーム鍵の対象・ID・鍵素材・状態の組。
    /// </summary>
    public class TeamAudienceKey
    {
        public TeamAudienceKey(string audienceId, string keyId, byte[] key, TeamAudienceKeyStatus status)
        {
            AudienceId = audienceId;
            KeyId = keyId;
            // The array reference is kept as passed, so later changes the caller makes to it show
            // through Key.
            Key = key;
            Status = status;
        }

        public string AudienceId { get; }

        public string KeyId { get; }

        /// <summary>32 バイトの鍵素材。</summary>
        public byte[] Key { get; }

        public TeamAudienceKeyStatus Status { get; }
    }

    /// <summary>
    /// チーム鍵の取得口。
    /// </summary>
    public interface ITeamCommentKeyProvider
    {
        /// <summary>指定対象（audience）の現行チーム鍵を返す。</summary>
        Task<TeamAudienceKey> GetActiveKeyAsync(string audienceId, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// 指定対象・鍵IDの鍵を、現行・退役済みの両方から返す（旧コメント復号用）。
        /// 見つからなければ null。
        /// </summary>
        Task<TeamAudienceKey> FindKeyAsync(string audienceId, string keyId, CancellationToken token = default(CancellationToken));
    }
}
