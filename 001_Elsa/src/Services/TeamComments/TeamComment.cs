/*
 * Decrypted form of one stored comment for the list and detail views; every string defaults to
 * empty rather than null, except DecryptFailureReason.
 */
namespace Elsa.Services.TeamComments
{
    /// <summary>
    /// 平文化されたコメント 1 件。UI（一覧・詳細）が扱う形。
    /// </summary>
    public class TeamComment
    {
        public string Id { get; set; } = string.Empty;

        public string AudienceId { get; set; } = string.Empty;

        /// <summary>本文を暗号化したチーム鍵の ID。</summary>
        public string KeyId { get; set; } = string.Empty;

        public string AuthorName { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        /// <summary>コメントが付された範囲の文言。</summary>
        public string AnchorText { get; set; } = string.Empty;

        public string BookmarkName { get; set; } = string.Empty;

        /// <summary>
        /// Both timestamps are kept as strings, so any parsing or formatting is left to the code
        /// that reads them.
        /// </summary>
        public string CreatedAtUtc { get; set; } = string.Empty;

        public string UpdatedAtUtc { get; set; } = string.Empty;

        /// <summary>このコメントを自分が復号できるか。</summary>
        public bool CanDecrypt { get; set; }

        /// <summary>復号できない理由の案内文。復号できたら null。</summary>
        public string DecryptFailureReason { get; set; }
    }
}
