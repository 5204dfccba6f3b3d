using System.Collections.Generic;
using System.Linq;
using Elsa.Models;
using Elsa.Services.AddinServices;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.SimilarArticleContextService;

/// <summary>
/// Builds the context from the chunks the hidden web view made of the window's document, by
/// paragraph: a chunk begins at the paragraph of its ParaId and runs up to the next chunk's.
/// </summary>
public sealed class SimilarArticleContextService : ISimilarArticleContextService
{
    public SimilarArticleContext? TryBuildContext(Selection? selection, DocumentServices services, IReadOnlyList<DocumentChunk> chunks)
    {
        var range = selection?.Range;
        if (range == null || range.Start == range.End)
            return null;

        var chunkParaIds = new HashSet<int?>(chunks.Select(chunk => chunk.ParaId));
        var paragraphs = services.Document.Paragraphs;
        var starts = new List<int>();
        for (var i = 1; i <= paragraphs.Count; i++)
        {
            if (chunkParaIds.Contains(paragraphs[i].ParaID))
                starts.Add(paragraphs[i].Range.Start);
        }

        var documentEnd = services.Document.Content.End;
        var selected = starts.Select((start, k) => (Start: start, End: k + 1 < starts.Count ? starts[k + 1] : documentEnd))
            .Where(chunk => chunk.Start < range.End && chunk.End > range.Start).ToList();
        if (selected.Count == 0)
            return null;

        var first = selected[0].Start;
        var last = selected[selected.Count - 1].End;
        return new SimilarArticleContext(first, last, services.Document.Range(first, last).Text);
    }
}
