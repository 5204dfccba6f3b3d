/*
 * Maps one JSON item's span and text keys with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elsa.Services.LintService
{
    /// <summary>
    /// Text defaults to empty when its key is absent, and despite the !, Span reads null if the
    /// span key was missing.
    /// </summary>
    internal class ReferrerDto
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
