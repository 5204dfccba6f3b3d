/*
 * Plain data classes for hyperlink cards: a card holds sections, and each section holds references
 * plus an optional external URL. Separate classes carry a clicked reference's card, section and
 * reference identifiers, and an external link target. Strings default to empty and arrays to empty
 * arrays, so a new object has no null collections. ExternalUrl and Payload are the only members
 * declared nullable.
 */
using System; // 需要 Array.Empty 建立安全的預設集合。

namespace Elsa.Forms.HlinkForm
{
    public class HlinkReference
    {
        public string Id { get; set; } = string.Empty; // 模型保存的參照識別碼。

        public string Text { get; set; } = string.Empty; // 前端顯示用參照文字。
    }

    public class HlinkSection
    {
        public string Id { get; set; } = string.Empty; // 模型保存的段落識別碼。

        public string ArticleLabel { get; set; } = string.Empty; // 法條段落標籤。

        public string? ExternalUrl { get; set; } = null; // 外部連結網址，未提供時為 null。

        public HlinkReference[] References { get; set; } = Array.Empty<HlinkReference>(); // 歷史參照集合。
    }

    public class HlinkCard
    {
        public string Id { get; set; } = string.Empty; // 模型保存的卡片識別碼。

        public string LawName { get; set; } = string.Empty; // 法律名稱。

        /// <summary>
        /// The count is stored on its own and is not computed here from Sections or their
        /// References.
        /// </summary>
        public int CitationCount { get; set; } = 0; // 引用數量顯示。

        public HlinkSection[] Sections { get; set; } = Array.Empty<HlinkSection>(); // 所屬段落。
    }

    public class HlinkReferenceClickPayload
    {
        public string CardId { get; set; } = string.Empty; // 被點擊歷史參照的卡片識別碼。

        public string SectionId { get; set; } = string.Empty; // 被點擊歷史參照所屬的段落識別碼。

        public string ReferenceId { get; set; } = string.Empty; // 被點擊的歷史參照識別碼。
    }

    /// <summary>
    /// A message pairs its Type with a Payload that stays null until it is assigned.
    /// </summary>
    public class HlinkReferenceClickMessage
    {
        public string Type { get; set; } = string.Empty; // WebMessage 類型。

        public HlinkReferenceClickPayload? Payload { get; set; } = null; // 由前端填入的點擊識別碼資料。
    }

    public class HlinkExternalLinkPayload
    {
        public string Url { get; set; } = string.Empty; // 明確的 http 或 https 外部連結目標。
    }
}
