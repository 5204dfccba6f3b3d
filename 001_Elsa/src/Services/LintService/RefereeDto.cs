/*
 * Binds one JSON item's span and text keys via Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elsa.Services.LintService
{
    /// <summary>
    /// Missing text stays empty, and the Span getter's ! still returns null when the span key is
    /// absent.
    /// </summary>
    internal class RefereeDto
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
