using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Services.LintService;
using Elsa.Services.VirtualDocumentService;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins.LawNamePlugin;

/// <summary>
/// Finds statute names no longer in force (INorsadexLintService.CheckLawName) on each update and
/// draws each with a wavy border and a popover naming what replaced it.
/// </summary>
public class LawNamePlugin : IPlugin
{
    private static readonly RenderParam LawNameStyle = new(OverlayStyle.WavyBorder, Color.FromArgb(0xE0, 0x7C, 0x3A, 0xED));

    private readonly INorsadexLintService _lintService;
    private readonly VirtualDocumentService _documentDataService;
    private readonly Document _document;

    public LawNamePlugin(INorsadexLintService lintService, VirtualDocumentService documentDataService, Document document)
    {
        _lintService = lintService;
        _documentDataService = documentDataService;
        _document = document;
    }

    public bool IsSlowPlugin => true;

    /// <summary>
    /// Each suggestion with the document spans it covers.
    /// </summary>
    public IReadOnlyList<(LawNameLintSuggestion Suggestion, List<OffsetRange> Ranges)> Suggestions { get; private set; } = [];

    /// <summary>
    /// When the linter gives no answer, the previous suggestions stay.
    /// </summary>
    public async Task OnUpdate(CancellationToken token)
    {
        var paragraphs = _documentDataService.VirtualParagraphs;
        if (paragraphs == null || paragraphs.Count == 0 || token.IsCancellationRequested)
        {
            return;
        }

        var suggestions = await _lintService.CheckLawName(paragraphs.Select(p => p.RevisionAppliedText).ToList(), token).ConfigureAwait(false);
        if (suggestions == null || token.IsCancellationRequested)
        {
            return;
        }

        Suggestions = suggestions
            .Select(s => (s, PluginDecorations.ToDocumentRanges(paragraphs[s.Span.Block], s.Span.Start, s.Span.End)))
            .ToList();
    }

    public void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove)
    {
    }

    public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange)
    {
        if (PluginDecorations.DocumentEnd(_document) is not { } documentEnd)
        {
            return [];
        }

        return Suggestions
            .SelectMany(s => PluginDecorations.Create(_document, documentEnd, s.Ranges, visibleOffsetRange,
                PluginDecorations.TextPopover($"{s.Suggestion.Original} → {s.Suggestion.Suggestion}", s.Suggestion.Message), LawNameStyle))
            .ToList();
    }

    public void Dispose()
    {
    }
}
