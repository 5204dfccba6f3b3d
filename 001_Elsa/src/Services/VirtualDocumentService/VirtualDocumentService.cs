using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Models;
using Elsa.OpenTelemetry;
using Elsa.Services.OOXmlParserService;
using Elsa.Utils;
using Elsa.Word;
using Microsoft.Extensions.Logging;
using R3;
using OOXmlParagraph = Elsa.Services.OOXmlParserService.OOXmlParagraph;

namespace Elsa.Services.VirtualDocumentService;

/// <summary>
/// The virtual paragraphs of one Word document, built from its parsed OOXML (OOXmlService reads
/// the document and hands the XML on to its subscribers). An update keeps the paragraphs that did
/// not change, with their IDs; a paragraph that changed keeps its ID when its paraId is found
/// again.
/// </summary>
public sealed class VirtualDocumentService : IVirtualDocumentService
{
    private readonly IDocument _document;
    private readonly OOXmlService.OOXmlService _ooxmlService;
    private readonly IUlidFactory _ulidFactory;
    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(VirtualDocumentService));
    private readonly SemaphoreSlim _updateLock = new(1, 1);

    /// <summary>
    /// The parsed paragraph each virtual paragraph was last built from, by its ID.
    /// </summary>
    private Dictionary<Ulid, OOXmlParagraph> _parsed = new();

    private IReadOnlyList<VirtualParagraph>? _virtualParagraphs;
    private string? _revisionSignature;
    private int _renderParamGeneration;

    public VirtualDocumentService(IDocument document, OOXmlService.OOXmlService ooxmlService, IUlidFactory ulidFactory)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
        _ooxmlService = ooxmlService ?? throw new ArgumentNullException(nameof(ooxmlService));
        _ulidFactory = ulidFactory ?? throw new ArgumentNullException(nameof(ulidFactory));
    }

    public IReadOnlyList<VirtualParagraph>? VirtualParagraphs => _virtualParagraphs;

    /// <summary>
    /// The reader of the document's OOXML; its XML subscribers get each flat XML it reads.
    /// </summary>
    public OOXmlService.OOXmlService OOXmlService => _ooxmlService;

    public int Version { get; private set; }

    /// <summary>
    /// Moves on each time the paragraphs change, so that render parameters computed for older
    /// paragraphs can be told apart.
    /// </summary>
    public int RenderParamGeneration => Volatile.Read(ref _renderParamGeneration);

    /// <summary>
    /// NoData until the first update; Valid after each update that changed the paragraphs;
    /// Invalid when the document could not be read.
    /// </summary>
    public BehaviorSubject<WithActivityValue<VirtualDocumentStatus>> VirtualParagraphsStatus { get; } =
        new(new WithActivityValue<VirtualDocumentStatus>(VirtualDocumentStatus.NoData));

    /// <summary>
    /// Raised when the document's deleted revisions change; the value says whether it has any.
    /// </summary>
    public Subject<WithActivityValue<bool>> RevisionChanged { get; } = new();

    /// <summary>
    /// The paragraphs' texts one after another, as Word's text of the document.
    /// </summary>
    public string WholeText { get; private set; } = string.Empty;

    /// <summary>
    /// Reads the document again and rebuilds the paragraphs that changed. True when any did.
    /// </summary>
    public async Task<bool> UpdateChangedVirtualParagraphs(CancellationToken cancellationToken)
    {
        using var _ = Instrumentation.Instance.StartActivity(nameof(UpdateChangedVirtualParagraphs));
        await _updateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (await ParseAsync(cancellationToken).ConfigureAwait(false) is not { } document)
            {
                return false;
            }

            var tocRanges = (document.TocRanges ?? Array.Empty<OffsetRange>()).ToList();
            var previous = _virtualParagraphs ?? Array.Empty<VirtualParagraph>();

            // Earlier paragraphs are found again by paraId; those without one (table row marks) in
            // their order.
            var byParaId = previous.Where(p => _parsed[p.ID].ParaId.HasValue)
                .GroupBy(p => _parsed[p.ID].ParaId!.Value)
                .ToDictionary(g => g.Key, g => new Queue<VirtualParagraph>(g));
            var withoutParaId = new Queue<VirtualParagraph>(previous.Where(p => !_parsed[p.ID].ParaId.HasValue));

            var version = Version + 1;
            var paragraphs = new List<VirtualParagraph>(document.Paragraphs?.Length ?? 0);
            var parsedById = new Dictionary<Ulid, OOXmlParagraph>();
            var changed = _virtualParagraphs == null || previous.Count != (document.Paragraphs?.Length ?? 0);
            foreach (var parsed in document.Paragraphs ?? Array.Empty<OOXmlParagraph>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                VirtualParagraph? earlier = parsed.ParaId is { } paraId
                    ? byParaId.TryGetValue(paraId, out var queue) && queue.Count > 0 ? queue.Dequeue() : null
                    : withoutParaId.Count > 0 ? withoutParaId.Dequeue() : null;
                var isToc = tocRanges.Any(r => r.Intersects(new OffsetRange(parsed.Start, parsed.End)));

                var paragraph = earlier != null && earlier.IsToc == isToc && OOXmlDocumentEqualityComparer.ParagraphEquals(_parsed[earlier.ID], parsed)
                    ? earlier
                    : VirtualParagraph.FromParsedParagraph(_document, _ulidFactory, parsed, version, earlier?.ID, tocRanges);
                changed |= paragraphs.Count >= previous.Count || !ReferenceEquals(previous[paragraphs.Count], paragraph);
                paragraphs.Add(paragraph);
                parsedById[paragraph.ID] = parsed;
            }

            if (!changed)
            {
                return false;
            }

            Publish(paragraphs, parsedById, version);
            return true;
        }
        finally
        {
            _updateLock.Release();
        }
    }

    /// <summary>
    /// Reads the document again and applies its deleted revisions (and texts) to the paragraphs of
    /// the same paraId, through VirtualParagraph.TryMergedWith; the paragraphs' positions stay.
    /// True when a paragraph's revision-applied text changed.
    /// </summary>
    public async Task<bool> UpdateDeleteRevisionRanges(CancellationToken cancellationToken)
    {
        using var _ = Instrumentation.Instance.StartActivity(nameof(UpdateDeleteRevisionRanges));
        await _updateLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_virtualParagraphs is not { } previous || await ParseAsync(cancellationToken).ConfigureAwait(false) is not { } document)
            {
                return false;
            }

            var version = Version + 1;
            var changed = false;
            var paragraphs = new List<VirtualParagraph>(previous.Count);
            var parsedById = new Dictionary<Ulid, OOXmlParagraph>(_parsed);
            foreach (var paragraph in previous)
            {
                if (paragraph.TryMergedWith(document, version, out var merged) && merged.RevisionAppliedText != paragraph.RevisionAppliedText)
                {
                    changed = true;
                    parsedById.Remove(paragraph.ID);
                    parsedById[merged.ID] = document.Paragraphs.First(p => p.ParaId == paragraph.ParaID);
                    paragraphs.Add(merged);
                }
                else
                {
                    paragraphs.Add(paragraph);
                }
            }

            if (!changed)
            {
                return false;
            }

            Publish(paragraphs, parsedById, version);
            return true;
        }
        finally
        {
            _updateLock.Release();
        }
    }

    public VirtualParagraph? GetVirtualParagraphFromOffset(int offset)
    {
        var paragraphs = _virtualParagraphs;
        return paragraphs == null ? null : BinarySearch.FindRange(paragraphs, offset, p => p.Start, p => p.End);
    }

    /// <summary>
    /// The paragraph whose range holds the offset (its start, not its end); null past the end or
    /// before the first update.
    /// </summary>
    public int? GetVirtualParagraphIndexFromOffset(int offset)
    {
        var paragraphs = _virtualParagraphs;
        if (paragraphs == null)
        {
            return null;
        }

        var index = BinarySearch.FindRangeIndex(paragraphs, offset, p => p.Start, p => p.End);
        return index < 0 ? null : index;
    }

    public void Dispose()
    {
        VirtualParagraphsStatus.OnCompleted();
        VirtualParagraphsStatus.Dispose();
        RevisionChanged.OnCompleted();
        RevisionChanged.Dispose();
        _updateLock.Dispose();
    }

    private async Task<OOXmlDocument?> ParseAsync(CancellationToken cancellationToken)
    {
        var document = await _ooxmlService.PushDocumentXmlUpdateAsync(cancellationToken).ConfigureAwait(false);
        if (document == null)
        {
            _logger.LogWarning(Strings.VirtualParagraphsOutOfDateLog);
            VirtualParagraphsStatus.OnNext(VirtualDocumentStatus.Invalid);
        }

        return document;
    }

    private void Publish(List<VirtualParagraph> paragraphs, Dictionary<Ulid, OOXmlParagraph> parsedById, int version)
    {
        _parsed = parsedById;
        _virtualParagraphs = paragraphs;
        WholeText = string.Concat(paragraphs.Select(p => p.Text));
        Version = version;
        Interlocked.Increment(ref _renderParamGeneration);

        // The deleted revisions, by their place in the document; the first reading sets them.
        var signature = string.Join("\n", parsedById.Values
            .OrderBy(p => p.Start)
            .SelectMany(p => (p.DeletedTexts ?? Array.Empty<OOXmlDeletedText>()).Select(d => $"{p.Start + d.Range.Start}:{d.Range.End - d.Range.Start}:{d.Text}")));
        var revisionChanged = _revisionSignature != null && _revisionSignature != signature;
        _revisionSignature = signature;

        VirtualParagraphsStatus.OnNext(VirtualDocumentStatus.Valid);
        if (revisionChanged)
        {
            RevisionChanged.OnNext(signature.Length > 0);
        }
    }
}
