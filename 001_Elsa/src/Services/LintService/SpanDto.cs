using Newtonsoft.Json;

namespace Elsa.Services.LintService
{
    /// <summary>
    /// A span as the linter sends it: the paragraph (block) and offsets counted in Unicode scalar
    /// values.
    /// </summary>
    internal class SpanDto
    {
        [JsonProperty("block")]
        public int Block { get; set; }

        [JsonProperty("start")]
        public int Start { get; set; }

        [JsonProperty("end")]
        public int End { get; set; }

        /// <summary>
        /// The span with UTF-16 offsets into paragraphs[Block].
        /// </summary>
        public Span ToSpan(Func<int, string> paragraphResolver) =>
            Span.FromProto(new Protos.NorsadexLinter.Span { Block = (uint)Block, Start = (uint)Start, End = (uint)End }, paragraphResolver);
    }

    /// <summary>
    /// One finding of the youjiyougo check as the linter sends it.
    /// </summary>
    internal class LintDto
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("span")]
        public SpanDto? Span { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [JsonProperty("word")]
        public string Word { get; set; } = string.Empty;
    }
}
