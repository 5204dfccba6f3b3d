using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Services.Dispatcher;
using Elsa.Services.NumberingMatcherService;
using Elsa.Services.VirtualDocumentService;
using Elsa.Word;
using Microsoft.Extensions.Logging;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins.NumberingPlugin;

/// <summary>
/// Follows the references to articles, paragraphs and items (第N条第M項第K号) in the document
/// through the numbering matcher: on each update it reads every paragraph's own number and the
/// references in its text, and resolves each new reference to the paragraph it points at. A
/// reference keeps its target across updates while its text and place stay the same, so when the
/// articles are renumbered it still points at the same paragraph; with
/// AutoRenumberReferencesEnabled its text is then rewritten to the target's new number. Resolved
/// references are bordered with a popover of their target; the others get a wavy border.
/// </summary>
public class NumberingPlugin : IPlugin
{
    private static readonly RenderParam ResolvedStyle = new(OverlayStyle.Border, Color.FromArgb(0xC0, 0x0D, 0x94, 0x88));
    private static readonly RenderParam UnresolvedStyle = new(OverlayStyle.WavyBorder, Color.FromArgb(0xC0, 0xD3, 0x2F, 0x2F));

    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(NumberingPlugin));
    private readonly INumberingMatcherService _matcher;
    private readonly VirtualDocumentService _documentDataService;
    private readonly IDocument _document;
    private readonly Document _wordDocument;
    private readonly IAddinDispatcherService? _dispatcher;

    /// <summary>
    /// The anchors of the last update by their key (paragraph, place and text).
    /// </summary>
    private Dictionary<string, NumberingReferenceAnchor> _anchors = new();

    private IReadOnlyList<VirtualParagraph> _paragraphs = [];

    public NumberingPlugin(INumberingMatcherService matcher, VirtualDocumentService documentDataService, Document wordDocument,
        IAddinDispatcherService? dispatcher = null)
    {
        _matcher = matcher;
        _documentDataService = documentDataService;
        _wordDocument = wordDocument;
        _document = new WordDocument(wordDocument);
        _dispatcher = dispatcher;
    }

    public bool IsSlowPlugin => true;

    /// <summary>
    /// Rewrites references whose target was renumbered (the ribbon's check box).
    /// </summary>
    public bool AutoRenumberReferencesEnabled { get; set; }

    public IReadOnlyList<NumberingReferenceAnchor> Anchors => _anchors.Values.ToList();

    /// <summary>
    /// The number of each numbered paragraph, with the article and paragraph it stands under.
    /// </summary>
    public IReadOnlyDictionary<Ulid, NumberedParagraph> NumberedParagraphs { get; private set; } = new Dictionary<Ulid, NumberedParagraph>();

    public async Task OnUpdate(CancellationToken token)
    {
        var paragraphs = _documentDataService.VirtualParagraphs;
        if (paragraphs == null || paragraphs.Count == 0 || token.IsCancellationRequested)
        {
            return;
        }

        var requests = paragraphs.Select(p => new ParagraphMatchRequest
        {
            Id = p.ID.ToString(),
            Text = p.RevisionAppliedText,
            ListLabel = string.IsNullOrEmpty(p.ListString) ? null : p.ListString,
            ListLevel = string.IsNullOrEmpty(p.ListString) ? null : p.ListLevelNumber,
            ListValue = string.IsNullOrEmpty(p.ListString) ? null : p.ListValue,
            ParseBranch = true,
        }).ToList();
        var results = await _matcher.FindNumberingsAsync(requests, Locale.Ja, token).ConfigureAwait(false);
        if (results == null || token.IsCancellationRequested)
        {
            return;
        }

        var byId = results.GroupBy(r => r.Id).ToDictionary(g => g.Key, g => g.First());
        var numbered = new Dictionary<Ulid, NumberedParagraph>();
        var anchors = new Dictionary<string, NumberingReferenceAnchor>();
        Numbering? current = null;
        foreach (var paragraph in paragraphs)
        {
            if (!byId.TryGetValue(paragraph.ID.ToString(), out var result))
            {
                continue;
            }

            if (result.Branch != null)
            {
                current = Descend(current, result.Branch);
                numbered[paragraph.ID] = new NumberedParagraph { Numbering = current };
            }

            foreach (var (numbering, info, range) in result.Ranges)
            {
                // A reference to a paragraph or item alone (第2項) points into the article the
                // text stands under.
                numbering.Jou ??= current?.Jou;
                var detected = paragraph.RevisionAppliedText.Substring(range.Start, range.Length);
                var key = $"{paragraph.ID}:{range.Start}:{detected}";
                var anchor = new NumberingReferenceAnchor
                {
                    Document = _document,
                    Numbering = numbering,
                    Info = info,
                    OffsetRange = paragraph.RestoreRange(range),
                    VirtualParagraphReference = new VirtualParagraphReference { Start = paragraph.Start },
                    DetectedText = detected,
                };
                if (_anchors.TryGetValue(key, out var previous))
                {
                    anchor.TargetVirtualParagraphID = previous.TargetVirtualParagraphID;
                }

                anchors[key] = anchor;
            }
        }

        var unresolved = anchors.Where(a => a.Value.TargetVirtualParagraphID == default)
            .Select(a => new ReferenceResolveRequest(a.Key, a.Value)).ToList();
        var resolved = await _matcher.ResolveNumberingReferencesAsync(paragraphs, numbered, unresolved, token).ConfigureAwait(false);
        if (token.IsCancellationRequested)
        {
            return;
        }

        foreach (var result in resolved ?? [])
        {
            if (anchors.TryGetValue(result.Id, out var anchor) && Ulid.TryParse(result.TargetParagraphId, out var target))
            {
                anchor.TargetVirtualParagraphID = target;
            }
        }

        _paragraphs = paragraphs;
        NumberedParagraphs = numbered;
        _anchors = anchors;

        if (AutoRenumberReferencesEnabled)
        {
            await RenumberAsync(paragraphs, numbered, anchors, token).ConfigureAwait(false);
        }
    }

    public void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove)
    {
    }

    public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange) => GetDecorationRanges(visibleOffsetRange, false);

    /// <summary>
    /// The decorations of the references; with unresolvedOnly only of those whose target was not
    /// found (the unlinked anchors route shows those).
    /// </summary>
    public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange, bool unresolvedOnly)
    {
        if (PluginDecorations.DocumentEnd(_wordDocument) is not { } documentEnd)
        {
            return [];
        }

        var paragraphs = _paragraphs.ToDictionary(p => p.ID);
        var decorations = new List<DecorationRange>();
        foreach (var anchor in _anchors.Values)
        {
            var paragraphStart = anchor.VirtualParagraphReference.Start.GetValueOrDefault();
            var ranges = anchor.OffsetRange.Ranges.Select(r => new OffsetRange(paragraphStart + r.Start, paragraphStart + r.End));
            if (paragraphs.TryGetValue(anchor.TargetVirtualParagraphID, out var target))
            {
                if (unresolvedOnly)
                {
                    continue;
                }

                decorations.AddRange(PluginDecorations.Create(_wordDocument, documentEnd, ranges, visibleOffsetRange,
                    PluginDecorations.TextPopover(anchor.DetectedText, target.ListString + target.RevisionAppliedText), ResolvedStyle));
            }
            else
            {
                decorations.AddRange(PluginDecorations.Create(_wordDocument, documentEnd, ranges, visibleOffsetRange, null, UnresolvedStyle));
            }
        }

        return decorations;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// A paragraph's own number placed under the numbers above it: an article starts a new path,
    /// a number in digits is a paragraph (項) of the current article, any other an item (号) of
    /// the current paragraph.
    /// </summary>
    private static Numbering Descend(Numbering? current, NumberingBranch branch)
    {
        if (branch.IsJou)
        {
            return new Numbering { Jou = branch };
        }

        var text = branch.Number.Text;
        return text.Length > 0 && text.All(c => c is >= '0' and <= '9' or >= '０' and <= '９')
            ? new Numbering { Jou = current?.Jou, Kou = branch }
            : new Numbering { Jou = current?.Jou, Kou = current?.Kou, Gou = branch };
    }

    /// <summary>
    /// Asks the matcher for the text each targeted reference should have now, and writes it where
    /// it differs from the text found, on Word's thread, the last reference first so the earlier
    /// offsets stay.
    /// </summary>
    private async Task RenumberAsync(IReadOnlyList<VirtualParagraph> paragraphs, Dictionary<Ulid, NumberedParagraph> numbered,
        Dictionary<string, NumberingReferenceAnchor> anchors, CancellationToken token)
    {
        var requests = anchors.Where(a => a.Value.TargetVirtualParagraphID != default)
            .Select(a => new ReferenceRenumberRequest(a.Key, a.Value, a.Value.DetectedText)).ToList();
        var plans = await _matcher.PlanReferenceRenumberingAsync(paragraphs, numbered, requests, token).ConfigureAwait(false);
        var replacements = (plans ?? [])
            .Where(p => anchors.ContainsKey(p.Id) && p.ReplacementText.Length > 0 && p.ReplacementText != anchors[p.Id].DetectedText)
            .Select(p => (Anchor: anchors[p.Id], Text: p.ReplacementText))
            .OrderByDescending(r => r.Anchor.Start)
            .ToList();
        if (replacements.Count == 0 || token.IsCancellationRequested)
        {
            return;
        }

        void Apply()
        {
            foreach (var (anchor, text) in replacements)
            {
                try
                {
                    var range = _document.Range(anchor.Start, anchor.End);
                    if (range.Text == anchor.DetectedText)
                    {
                        range.Text = text;
                    }
                }
                catch (COMException e)
                {
                    _logger.LogDebug(e, "The reference {Text} could not be renumbered", anchor.DetectedText);
                }
            }
        }

        if (_dispatcher == null)
        {
            Apply();
        }
        else
        {
            await _dispatcher.Dispatcher.PostAsync(Apply).ConfigureAwait(false);
        }
    }
}
