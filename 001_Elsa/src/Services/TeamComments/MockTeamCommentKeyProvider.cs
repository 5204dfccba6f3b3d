/*
 * Supplies team keys without any key store, deriving each key by hashing the audience and key ID,
 * so the same pair always yields the same bytes; one active and one retired ID are recognized.
 */
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.TeamComments
{
    /// <summary>
    /// モック鍵プロバイダ。
    /// mock-key-001（現行）と mock-key-000（退役済み）を持ち、退役済み鍵の復号経路も動作確認できる。
    /// 鍵は (audienceId, keyId) から決定的に導出する。
    /// </summary>
    public class MockTeamCommentKeyProvider : ITeamCommentKeyProvider
    {
        public const string ActiveKeyId = "mock-key-001";

        public const string RetiredKeyId = "mock-key-000";

        public Task<TeamAudienceKey> GetActiveKeyAsync(string audienceId, CancellationToken token)
        {
            return Task.FromResult(new TeamAudienceKey(audienceId, ActiveKeyId, DeriveMockKey(audienceId, ActiveKeyId), TeamAudienceKeyStatus.Active));
        }

        public Task<TeamAudienceKey> FindKeyAsync(string audienceId, string keyId, CancellationToken token)
        {
            if (keyId == ActiveKeyId)
            {
                return Task.FromResult(new TeamAudienceKey(audienceId, keyId, DeriveMockKey(audienceId, keyId), TeamAudienceKeyStatus.Active));
            }

            if (keyId == RetiredKeyId)
            {
                return Task.FromResult(new TeamAudienceKey(audienceId, keyId, DeriveMockKey(audienceId, keyId), TeamAudienceKeyStatus.Retired));
            }

            // Any other key ID, null included, gives a null result, and the cancellation token is
            // not consulted on any path.
            return Task.FromResult<TeamAudienceKey>(null);
        }

        private static byte[] DeriveMockKey(string audienceId, string keyId)
        {
            using (var sha = SHA256.Create())
            {
                // SHA-256 yields 32 bytes, the exact key length TeamCommentCrypto demands; for
                // audience "a" and the active ID the hashed text is
                // "mock-team-audience/a:mock-key-001".
                return sha.ComputeHash(Encoding.UTF8.GetBytes("mock-team-audience/" + audienceId + ":" + keyId));
            }
        }
    }
}
