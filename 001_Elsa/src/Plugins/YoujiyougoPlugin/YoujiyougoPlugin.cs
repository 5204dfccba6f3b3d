using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Popover;
using Elsa.Services.VirtualDocumentService;
using Elsa.Services.YoujiyougoService;
using Elsa.Utils;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins.YoujiyougoPlugin;

/// <summary>
/// Checks word and spelling usage (youjiyougo, IYoujiyougoService) on each update and draws each
/// finding with a wavy border and a popover of its message.
/// </summary>
public class YoujiyougoPlugin : ParagraphCheckPlugin<Lint>
{
    private readonly IYoujiyougoService _youjiyougoService;

    public YoujiyougoPlugin(IYoujiyougoService youjiyougoService, VirtualDocumentService documentDataService, Document document)
        : base(documentDataService, document, Color.FromArgb(0xE0, 0x05, 0x96, 0x69))
    {
        _youjiyougoService = youjiyougoService;
    }

    /// <summary>
    /// Each finding with the document spans it covers.
    /// </summary>
    public IReadOnlyList<(Lint Lint, List<OffsetRange> Ranges)> Lints => Findings;

    /// <summary>
    /// Findings without a span, or naming a paragraph not sent, are left out.
    /// </summary>
    protected override async Task<IEnumerable<(Lint, List<OffsetRange>)>?> Check(
        IReadOnlyList<VirtualParagraph> paragraphs, List<string> texts, CancellationToken token)
    {
        var response = await _youjiyougoService.YoujiyougoCheckAsync(new YoujiyougoCheckArgs(texts), token).ConfigureAwait(false);
        return response?.Youjiyougo?.Lints?
            .Where(l => l.Span != null && l.Span.Block >= 0 && l.Span.Block < paragraphs.Count)
            .Select(l =>
            {
                var text = texts[l.Span.Block];
                var start = USVOffsetConverter.ToUtf16Offset(text, l.Span.Start);
                var end = USVOffsetConverter.ToUtf16Offset(text, l.Span.End);
                return (l, PluginDecorations.ToDocumentRanges(paragraphs[l.Span.Block], start, Math.Max(start, end)));
            });
    }

    protected override IPopoverParams Popover(Lint lint) => PluginDecorations.TextPopover(lint.Word, lint.Message);
}
