using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Plugins.LintPlugin;
using Elsa.Popover;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Plugins;

/// <summary>
/// What the checking plugins share: placing a span of a paragraph's revision-applied text in the
/// document, and turning document spans into decorations with a text popover.
/// </summary>
internal static class PluginDecorations
{
    /// <summary>
    /// The document spans of [start, end) of the paragraph's revision-applied text: one per piece
    /// that deleted revisions leave of it.
    /// </summary>
    public static List<OffsetRange> ToDocumentRanges(VirtualParagraph paragraph, int start, int end) =>
        paragraph.RestoreRange(new OffsetRange(start, end)).Ranges
            .Select(r => new OffsetRange(paragraph.Start + r.Start, paragraph.Start + r.End))
            .ToList();

    /// <summary>
    /// The document's end, null when Word cannot give it (the plugins then draw nothing).
    /// </summary>
    public static int? DocumentEnd(Document document)
    {
        try
        {
            return document.Content.End;
        }
        catch (COMException)
        {
            return null;
        }
    }

    /// <summary>
    /// A decoration for each span that meets the visible span and ends within the document, under
    /// the popover key given.
    /// </summary>
    public static IEnumerable<DecorationRange> Create(Document document, int documentEnd, IEnumerable<OffsetRange> ranges,
        OffsetRange visibleOffsetRange, IPopoverParams? popoverParams, RenderParam renderParam, string? popoverKey = null) =>
        ranges.Where(r => r.Intersects(visibleOffsetRange) && r.End <= documentEnd)
            .Select(r => new DecorationRange(document.Range(r.Start, r.End), popoverParams, new List<RenderParam> { renderParam }, popoverKey));

    /// <summary>
    /// A popover showing a title and lines of plain text.
    /// </summary>
    public static IPopoverParams TextPopover(string title, params string[] lines)
    {
        var block = new PopoverTextBlock();
        foreach (var line in lines)
        {
            block.AddLine(new PopoverLine(new PopoverPlainText(line)));
        }

        return new NgWordPopoverParams(title, null, block);
    }
}
