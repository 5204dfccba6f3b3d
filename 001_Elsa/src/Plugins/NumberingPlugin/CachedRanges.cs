using System.Collections.Generic;
using Elsa.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Elsa.Plugins.NumberingPlugin
{
    /// <summary>
    /// The Word ranges of an anchor's parts, with the document they were taken from
    /// (NumberingReferenceAnchor.CachedRange).
    /// </summary>
    public class CachedRanges
    {
        public CachedRanges(List<Range> ranges, IDocument document)
        {
            Ranges = ranges;
            Document = document;
        }

        public IReadOnlyList<Range> Ranges { get; }

        public IDocument Document { get; }
    }
}
