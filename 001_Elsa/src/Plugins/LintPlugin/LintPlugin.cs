using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Services.VirtualDocumentService;
using Service = Elsa.Services.LintService;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins.LintPlugin;

/// <summary>
/// Checks the document with the linter (INorsadexLintService.Check) on each update and keeps its
/// findings placed in the paragraphs checked: NG words, spellings of one word used side by side
/// (unamiously, oversight), and definitions with their undefined names. NG words are drawn with a
/// wavy border, inconsistent spellings highlighted and undefined names bordered, each with a
/// popover of its message; each definition's name is double-bordered, with a definition popover.
/// </summary>
public class LintPlugin : IPlugin
{
    private static readonly RenderParam NgWordStyle = new(OverlayStyle.WavyBorder, Color.FromArgb(0xE0, 0xD3, 0x2F, 0x2F));
    private static readonly RenderParam InconsistencyStyle = new(OverlayStyle.Highlight, Color.FromArgb(0x40, 0xF5, 0x9E, 0x0B));
    private static readonly RenderParam UndefinedStyle = new(OverlayStyle.Border, Color.FromArgb(0xC0, 0x25, 0x63, 0xEB));
    private static readonly RenderParam DefinitionStyle = new(OverlayStyle.DoubleBorder, Color.FromArgb(0xC0, 0x16, 0xA3, 0x4A));

    private readonly Service.INorsadexLintService _lintService;
    private readonly VirtualDocumentService _documentDataService;
    private readonly Document _document;

    public LintPlugin(Service.INorsadexLintService lintService, VirtualDocumentService documentDataService, Document document)
    {
        _lintService = lintService;
        _documentDataService = documentDataService;
        _document = document;
    }

    /// <summary>
    /// The linter is a server call.
    /// </summary>
    public bool IsSlowPlugin => true;

    public NgWordOutput NgWordOutput { get; private set; } = new();

    public InconsistencyOutput UnamiouslyOutput { get; private set; } = new();

    public InconsistencyOutput OversightOutput { get; private set; } = new();

    public ReferenceResolverOutput ReferenceResolverOutput { get; private set; } = new();

    /// <summary>
    /// Sends every paragraph's revision-applied text. When the linter gives no answer, the
    /// previous findings stay.
    /// </summary>
    public async Task OnUpdate(CancellationToken token)
    {
        var paragraphs = _documentDataService.VirtualParagraphs;
        if (paragraphs == null || paragraphs.Count == 0 || token.IsCancellationRequested)
        {
            return;
        }

        var output = await _lintService.Check(paragraphs.Select(p => p.RevisionAppliedText).ToList(), token).ConfigureAwait(false);
        if (output == null || token.IsCancellationRequested)
        {
            return;
        }

        SplittedParagraphOffsetRange Place(Service.Span span) => new(
            paragraphs[span.Block].RestoreRange(new OffsetRange(span.Start, span.End)).Ranges
                .Select(r => new ParagraphOffsetRange(r.Start, r.End, paragraphs[span.Block].Start, span.Block))
                .ToList());

        InconsistencyOutput Inconsistencies(Service.InconsistencyOutput inconsistencies) => new(
            inconsistencies.Inconsistencies.Select(i => new Inconsistency(
                i.Items.Select(item => new InconsistentItem(item.Text, item.Spans.Select(Place).ToList())).ToList(), i.Key)).ToList());

        NgWordOutput = new NgWordOutput(output.NgWord.NgWords
            .Select(l => new Lint(l.Name, Place(l.Span), (Level)(int)l.Level, l.Message)).ToList());
        UnamiouslyOutput = Inconsistencies(output.Unamiously);
        OversightOutput = Inconsistencies(output.Oversight);
        ReferenceResolverOutput = new ReferenceResolverOutput(
            output.ReferenceResolver.Definitions.Select(d => new Definition(
                new Referrer(d.Referrer.Text, Place(d.Referrer.Span)),
                new Referee(d.Referee.Text, Place(d.Referee.Span), paragraphs[d.Referee.Span.Block].RevisionAppliedText),
                d.ReferrerOccurrence.Select(Place).ToList(),
                d.RefereeOccurrence.Select(Place).ToList())).ToList(),
            output.ReferenceResolver.UndefinedReferrers.Select(u => new UndefinedReferrer(u.Text, Place(u.Span))).ToList());
    }

    /// <summary>
    /// Popovers open from the decorations (the renderer's caret handling).
    /// </summary>
    public void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove)
    {
    }

    public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange) => GetDecorationRanges(visibleOffsetRange, LintKinds.All);

    /// <summary>
    /// The decorations of the findings of the given kinds (a check route shows its own); each
    /// carries its finding's kind and number as its popover key.
    /// </summary>
    public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange, LintKinds kinds)
    {
        if (PluginDecorations.DocumentEnd(_document) is not { } documentEnd)
        {
            return [];
        }

        static IEnumerable<OffsetRange> Ranges(SplittedParagraphOffsetRange span) =>
            span.Ranges.Select(r => new OffsetRange(r.ParagraphStart + r.Start, r.ParagraphStart + r.End));

        // Each finding with its number in its list; none when its kind is not asked for.
        IEnumerable<(T Finding, int Number)> Numbered<T>(IEnumerable<T> findings, LintKinds kind) =>
            (kinds & kind) != 0 ? findings.Select((finding, number) => (finding, number)) : [];

        var decorations = new List<DecorationRange>();
        foreach (var (lint, number) in Numbered(NgWordOutput.NgWords, LintKinds.NgWord))
        {
            decorations.AddRange(PluginDecorations.Create(_document, documentEnd, Ranges(lint.Span), visibleOffsetRange,
                PluginDecorations.TextPopover(lint.Name, lint.Message), NgWordStyle, $"{LintKinds.NgWord}:{number}"));
        }

        foreach (var (inconsistency, number) in Numbered(UnamiouslyOutput.Inconsistencies.Concat(OversightOutput.Inconsistencies), LintKinds.Inconsistency))
        {
            var popover = PluginDecorations.TextPopover(inconsistency.Key, inconsistency.Items.Select(i => $"{i.Text} ({i.Spans.Count})").ToArray());
            foreach (var item in inconsistency.Items)
            {
                decorations.AddRange(PluginDecorations.Create(_document, documentEnd, item.Spans.SelectMany(Ranges), visibleOffsetRange,
                    popover, InconsistencyStyle, $"{LintKinds.Inconsistency}:{number}"));
            }
        }

        // An unused definition is one whose name occurs nowhere else.
        foreach (var (definition, number) in Numbered(ReferenceResolverOutput.Definitions, LintKinds.Definition | LintKinds.UnusedDefinition)
                     .Where(d => kinds.HasFlag(LintKinds.Definition) || d.Finding.ReferrerOccurrence.Count == 0))
        {
            decorations.AddRange(PluginDecorations.Create(_document, documentEnd, Ranges(definition.Referrer.Span), visibleOffsetRange,
                new DefinitionPopoverParams(definition.Referrer.Text, definition.Referee.Text), DefinitionStyle, $"{LintKinds.Definition}:{number}"));
        }

        foreach (var (undefined, number) in Numbered(ReferenceResolverOutput.UndefinedReferrers, LintKinds.UndefinedReferrer))
        {
            decorations.AddRange(PluginDecorations.Create(_document, documentEnd, Ranges(undefined.Span), visibleOffsetRange,
                PluginDecorations.TextPopover(undefined.Text), UndefinedStyle, $"{LintKinds.UndefinedReferrer}:{number}"));
        }

        return decorations;
    }

    public void Dispose()
    {
    }
}
