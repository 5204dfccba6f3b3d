using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.TeamComments
{
    /// <summary>
    /// The team comments of one document in clear: each stored envelope's content key is
    /// unwrapped with the team key its audience and key id name, and its body decrypted with it.
    /// A comment whose key is unknown or whose blobs do not verify is listed as one that can't be
    /// read, with the reason.
    /// </summary>
    public sealed class TeamCommentService
    {
        private const string KeyNotFound = "このコメントを読むためのチーム鍵がありません。";
        private const string DecryptFailed = "このコメントは復号できませんでした。";

        private readonly ILogger? _logger = ElsaLogger.Instance.CreateLogger(nameof(TeamCommentService));
        private readonly ITeamCommentRepository _repository;
        private readonly ITeamCommentKeyProvider _keyProvider;

        public TeamCommentService(ITeamCommentRepository repository, ITeamCommentKeyProvider keyProvider)
        {
            _repository = repository;
            _keyProvider = keyProvider;
        }

        /// <summary>
        /// Every stored comment, in stored order.
        /// </summary>
        public async Task<List<TeamComment>> ListAsync(CancellationToken token)
        {
            var comments = new List<TeamComment>();
            foreach (var envelope in _repository.Load().Envelopes)
            {
                token.ThrowIfCancellationRequested();
                var comment = new TeamComment
                {
                    Id = envelope.Id,
                    AudienceId = envelope.AudienceId,
                    KeyId = envelope.KeyId,
                    BookmarkName = envelope.BookmarkName,
                    CreatedAtUtc = envelope.CreatedAtUtc,
                    UpdatedAtUtc = envelope.UpdatedAtUtc,
                };

                var key = await _keyProvider.FindKeyAsync(envelope.AudienceId, envelope.KeyId, token).ConfigureAwait(false);
                var body = key == null ? null : Decrypt(envelope, key);
                if (body != null)
                {
                    comment.CanDecrypt = true;
                    comment.AuthorName = body.AuthorName;
                    comment.Text = body.Text;
                    comment.AnchorText = body.AnchorText;
                }
                else
                {
                    comment.DecryptFailureReason = key == null ? KeyNotFound : DecryptFailed;
                }

                comments.Add(comment);
            }

            return comments;
        }

        /// <summary>
        /// Removes the stored comment with the id; false when there is none.
        /// </summary>
        public Task<bool> DeleteAsync(string id, CancellationToken token)
        {
            var payload = _repository.Load();
            if (payload.Envelopes.RemoveAll(envelope => envelope.Id == id) == 0)
            {
                return Task.FromResult(false);
            }

            token.ThrowIfCancellationRequested();
            _repository.Save(payload);
            return Task.FromResult(true);
        }

        private TeamCommentBody? Decrypt(TeamCommentEnvelope envelope, TeamAudienceKey key)
        {
            if (!TeamCommentCrypto.TryDecrypt(key.Key, envelope.WrappedContentKey, TeamCommentCrypto.BuildWrapHeader(envelope.AudienceId, envelope.KeyId), out var contentKey)
                || !TeamCommentCrypto.TryDecrypt(contentKey, envelope.Body, TeamCommentCrypto.BuildBodyHeader(envelope.AudienceId, envelope.KeyId), out var plaintext))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<TeamCommentBody>(Encoding.UTF8.GetString(plaintext));
            }
            catch (JsonException e)
            {
                _logger?.LogWarning(e, "Team comment {Id}: the decrypted body is not a comment", envelope.Id);
                return null;
            }
        }
    }
}
