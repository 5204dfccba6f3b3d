using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Popover;
using Elsa.Services.VirtualDocumentService;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins;

/// <summary>
/// Base of the plugins that send every paragraph's revision-applied text to a check on each update
/// and draw each finding with a wavy border of one colour and a popover. When the check gives no answer, the
/// previous findings stay.
/// </summary>
public abstract class ParagraphCheckPlugin<T> : IPlugin
{
    private readonly VirtualDocumentService _documentDataService;
    private readonly Document _document;
    private readonly RenderParam _style;

    protected ParagraphCheckPlugin(VirtualDocumentService documentDataService, Document document, Color color)
    {
        _documentDataService = documentDataService;
        _document = document;
        _style = new RenderParam(OverlayStyle.WavyBorder, color);
    }

    public bool IsSlowPlugin => true;

    /// <summary>
    /// Each finding with the document spans it covers.
    /// </summary>
    protected IReadOnlyList<(T Finding, List<OffsetRange> Ranges)> Findings { get; private set; } = [];

    public async Task OnUpdate(CancellationToken token)
    {
        var paragraphs = _documentDataService.VirtualParagraphs;
        if (paragraphs == null || paragraphs.Count == 0 || token.IsCancellationRequested)
        {
            return;
        }

        var findings = await Check(paragraphs, paragraphs.Select(p => p.RevisionAppliedText).ToList(), token).ConfigureAwait(false);
        if (findings == null || token.IsCancellationRequested)
        {
            return;
        }

        Findings = findings.ToList();
    }

    /// <summary>
    /// The findings in <paramref name="texts"/> (the paragraphs' texts, as sent), each with its
    /// document spans; null when the check gives no answer.
    /// </summary>
    protected abstract Task<IEnumerable<(T, List<OffsetRange>)>?> Check(IReadOnlyList<VirtualParagraph> paragraphs, List<string> texts, CancellationToken token);

    /// <summary>
    /// The popover a finding's decorations show.
    /// </summary>
    protected abstract IPopoverParams Popover(T finding);

    public void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove)
    {
    }

    public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange)
    {
        if (PluginDecorations.DocumentEnd(_document) is not { } documentEnd)
        {
            return [];
        }

        return Findings
            .SelectMany(f => PluginDecorations.Create(_document, documentEnd, f.Ranges, visibleOffsetRange, Popover(f.Finding), _style))
            .ToList();
    }

    public void Dispose()
    {
    }
}
