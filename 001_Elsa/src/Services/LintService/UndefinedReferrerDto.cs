/*
 * Deserializes one JSON item's span and text keys through Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elsa.Services.LintService
{
    /// <summary>
    /// Absent keys leave Text empty and Span null, and the getter's ! does not prevent that null.
    /// </summary>
    internal class UndefinedReferrerDto
    {

        /// <summary>
        /// 文章位置
        /// </summary>
        private SpanDto? span;

        /// <summary>
        /// 文章位置
        /// </summary>
        [JsonProperty("span")]
        public SpanDto? Span { get => span!; set => span = value; }

        /// <summary>
        /// 文章
        /// </summary>
        [JsonProperty("text")]
        public string Text { get; set; } = string.Empty;

    }
}
