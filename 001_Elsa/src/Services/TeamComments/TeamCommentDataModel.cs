/*
 * JSON shapes for stored comments: a payload holds a version and envelopes, each envelope holds
 * two encrypted blobs plus clear metadata, and JsonProperty fixes the camelCase names written out.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elsa.Services.TeamComments
{
    /// <summary>
    /// 暗号化ブロブ。IV・暗号文・認証タグをそれぞれ Base64 文字列で持つ。
    /// </summary>
    public class EncryptedBlob
    {
        [JsonProperty("iv")]
        public string IvBase64 { get; set; } = string.Empty;

        [JsonProperty("ciphertext")]
        public string CiphertextBase64 { get; set; } = string.Empty;

        /// <summary>
        /// Encrypt-then-MAC の認証タグ。復号前にここを照合する。
        /// </summary>
        [JsonProperty("mac")]
        public string MacBase64 { get; set; } = string.Empty;
    }

    /// <summary>
    /// コメント 1 件の保存形。
    /// 本文は内容鍵で暗号化し、内容鍵はチーム鍵で包んで wrappedContentKey に持つ。
    /// </summary>
    public class TeamCommentEnvelope
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("audienceId")]
        public string AudienceId { get; set; } = string.Empty;

        /// <summary>本文を暗号化したチーム鍵の ID。</summary>
        [JsonProperty("keyId")]
        public string KeyId { get; set; } = string.Empty;

        [JsonProperty("wrappedContentKey")]
        public EncryptedBlob WrappedContentKey { get; set; } = new EncryptedBlob();

        [JsonProperty("body")]
        public EncryptedBlob Body { get; set; } = new EncryptedBlob();

        /// <summary>対応ブックマーク名（本文の範囲を指すブックマーク）。</summary>
        [JsonProperty("bookmarkName")]
        public string BookmarkName { get; set; } = string.Empty;

        [JsonProperty("createdAtUtc")]
        public string CreatedAtUtc { get; set; } = string.Empty;

        [JsonProperty("updatedAtUtc")]
        public string UpdatedAtUtc { get; set; } = string.Empty;
    }

    /// <summary>
    /// 文書の Custom XML part に格納するコメント一式。
    /// </summary>
    public class TeamCommentDocumentPayload
    {
        public const int CurrentVersion = 1;

        [JsonProperty("version")]
        public int Version { get; set; } = CurrentVersion;

        [JsonProperty("envelopes")]
        public List<TeamCommentEnvelope> Envelopes { get; set; } = new List<TeamCommentEnvelope>();
    }
}
