/*
 * Sends the paragraph texts to the law-name check and turns each suggestion into document ranges
 * plus a popover. Check maps each suggestion's paragraph-relative span onto its paragraph; Popover
 * builds the popover text from the suggestion.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Popover;
using Elsa.Services.LintService;
using Elsa.Services.VirtualDocumentService;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins.LawNamePlugin;

/// <summary>
/// Finds statute names no longer in force (INorsadexLintService.CheckLawName) on each update and
/// draws each with a wavy border and a popover naming what replaced it.
/// </summary>
public class LawNamePlugin : ParagraphCheckPlugin<LawNameLintSuggestion>
{
    private readonly INorsadexLintService _lintService;

    public LawNamePlugin(INorsadexLintService lintService, VirtualDocumentService documentDataService, Document document)
        : base(documentDataService, document, Color.FromArgb(0xE0, 0x7C, 0x3A, 0xED))
    {
        _lintService = lintService;
    }

    /// <summary>
    /// A null reply from the service stays null. Span.Block indexes paragraphs, so the service's
    /// blocks must follow the order of the paragraphs list; Start and End are offsets inside that
    /// one paragraph.
    /// </summary>
    protected override async Task<IEnumerable<(LawNameLintSuggestion, List<OffsetRange>)>?> Check(
        IReadOnlyList<VirtualParagraph> paragraphs, List<string> texts, CancellationToken token) =>
        (await _lintService.CheckLawName(texts, token).ConfigureAwait(false))?
            .Select(s => (s, PluginDecorations.ToDocumentRanges(paragraphs[s.Span.Block], s.Span.Start, s.Span.End)));

    /// <summary>
    /// The title puts the old name and its replacement side by side, with the service's message
    /// below.
    /// </summary>
    protected override IPopoverParams Popover(LawNameLintSuggestion suggestion) =>
        PluginDecorations.TextPopover($"{suggestion.Original} → {suggestion.Suggestion}", suggestion.Message);
}
