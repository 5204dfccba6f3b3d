using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Services.VirtualDocumentService;
using Elsa.Services.YoujiyougoService;
using Elsa.Utils;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins.YoujiyougoPlugin;

/// <summary>
/// Checks word and spelling usage (youjiyougo, IYoujiyougoService) on each update and draws each
/// finding with a wavy border and a popover of its message.
/// </summary>
public class YoujiyougoPlugin : IPlugin
{
    private static readonly RenderParam YoujiyougoStyle = new(OverlayStyle.WavyBorder, Color.FromArgb(0xE0, 0x05, 0x96, 0x69));

    private readonly IYoujiyougoService _youjiyougoService;
    private readonly VirtualDocumentService _documentDataService;
    private readonly Document _document;

    public YoujiyougoPlugin(IYoujiyougoService youjiyougoService, VirtualDocumentService documentDataService, Document document)
    {
        _youjiyougoService = youjiyougoService;
        _documentDataService = documentDataService;
        _document = document;
    }

    public bool IsSlowPlugin => true;

    /// <summary>
    /// Each finding with the document spans it covers.
    /// </summary>
    public IReadOnlyList<(Lint Lint, List<OffsetRange> Ranges)> Lints { get; private set; } = [];

    /// <summary>
    /// Findings without a span, or naming a paragraph not sent, are left out. When the check gives
    /// no answer, the previous findings stay.
    /// </summary>
    public async Task OnUpdate(CancellationToken token)
    {
        var paragraphs = _documentDataService.VirtualParagraphs;
        if (paragraphs == null || paragraphs.Count == 0 || token.IsCancellationRequested)
        {
            return;
        }

        var texts = paragraphs.Select(p => p.RevisionAppliedText).ToList();
        var response = await _youjiyougoService.YoujiyougoCheckAsync(new YoujiyougoCheckArgs(texts), token).ConfigureAwait(false);
        if (response?.Youjiyougo?.Lints == null || token.IsCancellationRequested)
        {
            return;
        }

        Lints = response.Youjiyougo.Lints
            .Where(l => l.Span != null && l.Span.Block >= 0 && l.Span.Block < paragraphs.Count)
            .Select(l =>
            {
                var text = texts[l.Span.Block];
                var start = USVOffsetConverter.ToUtf16Offset(text, l.Span.Start);
                var end = USVOffsetConverter.ToUtf16Offset(text, l.Span.End);
                return (l, PluginDecorations.ToDocumentRanges(paragraphs[l.Span.Block], start, Math.Max(start, end)));
            })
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

        return Lints
            .SelectMany(l => PluginDecorations.Create(_document, documentEnd, l.Ranges, visibleOffsetRange,
                PluginDecorations.TextPopover(l.Lint.Word, l.Lint.Message), YoujiyougoStyle))
            .ToList();
    }

    public void Dispose()
    {
    }
}
