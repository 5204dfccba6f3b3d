/*
 * Newtonsoft.Json shapes for a chunking call, where the attributes fix the JSON names: the request
 * sends XML plus two splitting flags, and the response carries a status, a message and a list of
 * chunks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elsa.Services.ElsaServer
{
    /// <summary>
    /// 청킹 요청 본문
    /// </summary>
    internal sealed class ChunkRequestBody
    {
        /// <summary>XML 문자열</summary>
        [JsonProperty("xml")]
        public string Xml { get; set; } = string.Empty;

        /// <summary>표 분할 비활성화</summary>
        [JsonProperty("disable_table_splitting")]
        public bool DisableTableSplitting { get; set; }

        /// <summary>브랜치 분할 활성화</summary>
        [JsonProperty("enable_branch_splitting")]
        public bool EnableBranchSplitting { get; set; }
    }

    /// <summary>
    /// 청킹 응답 본문
    /// </summary>
    internal sealed class ChunkResponseBody
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// No initializer is given, so this stays null when the response has no "chunks" field.
        /// </summary>
        [JsonProperty("chunks")]
        public List<ChunkItemBody> Chunks { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    internal sealed class ChunkItemBody
    {
        /// <summary>
        /// Nullable, so a missing or null paraId reads as null instead of 0.
        /// </summary>
        [JsonProperty("paraId")]
        public int? ParaId { get; set; }

        [JsonProperty("rawText")]
        public string RawText { get; set; }
    }
}
