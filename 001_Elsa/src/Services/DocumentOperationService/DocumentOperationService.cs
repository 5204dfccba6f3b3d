using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Elsa.Forms.Messages;
using Elsa.Logging;
using Elsa.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Elsa.Services.DocumentOperationService;

/// <summary>
/// The operations the task panes ask of one Word document, over Word's object model. Offsets are
/// Word's character positions in the main story; paragraph indexes are zero-based (Word's
/// Paragraphs collection is one-based).
/// </summary>
public class DocumentOperationService : IDocumentOperationService
{
    private readonly Document _document;

    private ILogger? _logger;

    private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(DocumentOperationService));

    public DocumentOperationService(Document document)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
    }

    /// <summary>
    /// Selects [start, end) counted from the first character of paragraph paragraphIndex.
    /// </summary>
    public void SelectRangeInParagraph(int paragraphIndex, int start, int end)
    {
        int paragraphStart = GetParagraphRange(paragraphIndex).Start;
        _document.Range(paragraphStart + start, paragraphStart + end).Select();
    }

    /// <summary>
    /// Selects the paragraph with its paragraph mark.
    /// </summary>
    public void SelectWholeParagraph(int paragraphIndex)
    {
        GetParagraphRange(paragraphIndex).Select();
    }

    /// <summary>
    /// Selects [start, end) given as document offsets.
    /// </summary>
    public void SelectRangeByRangeInParagraph(int start, int end)
    {
        _document.Range(start, end).Select();
    }

    /// <summary>
    /// Selects the block (paragraph) that holds the document offset rangeStart, without its
    /// paragraph mark.
    /// </summary>
    public void SelectBlockInParagraph(int rangeStart)
    {
        Range paragraph = _document.Range(rangeStart, rangeStart).Paragraphs[1].Range;
        _document.Range(paragraph.Start, Math.Max(paragraph.Start, paragraph.End - 1)).Select();
    }

    public bool ReplaceText(SplittedOffsetRange ranges, string to, string from)
    {
        return ReplaceTextWithResult(ranges, to, from) == TextReplaceExecutionResult.Success;
    }

    /// <summary>
    /// The pieces of ranges together must still read from; then the first piece takes to and the
    /// others are deleted. Nothing changes when the text differs (StaleTargetMismatch) or the
    /// ranges are empty or outside the document (Failed).
    /// </summary>
    public TextReplaceExecutionResult ReplaceTextWithResult(SplittedOffsetRange ranges, string to, string from)
    {
        if (ranges?.Ranges == null || ranges.Ranges.Count == 0)
        {
            return TextReplaceExecutionResult.Failed;
        }

        try
        {
            var pieces = ranges.Ranges.OrderBy(r => r.Start).ToList();
            if (!IsDisjoint(pieces))
            {
                return TextReplaceExecutionResult.Failed;
            }

            string current = string.Concat(pieces.Select(p => _document.Range(p.Start, p.End).Text));
            if (current != (from ?? string.Empty))
            {
                return TextReplaceExecutionResult.StaleTargetMismatch;
            }

            ReplacePieces(pieces, to);
            return TextReplaceExecutionResult.Success;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Replace text failed at {Ranges}", ranges);
            return TextReplaceExecutionResult.Failed;
        }
    }

    public bool BatchReplaceText(List<BatchReplaceTextMessageItem> items)
    {
        return BatchReplaceTextWithResult(items) == TextReplaceExecutionResult.Success;
    }

    public TextReplaceExecutionResult BatchReplaceTextWithResult(List<BatchReplaceTextMessageItem> items)
    {
        return BatchReplaceTextWithResult(items, false, string.Empty);
    }

    public TextReplaceExecutionResult BatchReplaceTextWithResult(List<BatchReplaceTextMessageItem> items, bool adjustRevisionView)
    {
        return BatchReplaceTextWithResult(items, adjustRevisionView, string.Empty);
    }

    /// <summary>
    /// All or nothing: every item must still read its From, or nothing is replaced
    /// (StaleTargetMismatch); items without a range, overlapping or outside the document give
    /// Failed. The replacements are made from the end of the document backwards, so the offsets of
    /// the items still to come stay valid; with undoRecordName they form one undo entry of that
    /// name. adjustRevisionView is not acted on yet: the revision view is left as it is.
    /// </summary>
    public TextReplaceExecutionResult BatchReplaceTextWithResult(List<BatchReplaceTextMessageItem> items, bool adjustRevisionView, string undoRecordName)
    {
        if (items == null || items.Count == 0 || items.Any(i => i?.ParagraphRange == null))
        {
            return TextReplaceExecutionResult.Failed;
        }

        try
        {
            var targets = items
                .Select(i => (Range: ToDocumentRange(i.ParagraphRange!), Item: i))
                .OrderBy(t => t.Range.Start)
                .ToList();
            if (!IsDisjoint(targets.Select(t => t.Range).ToList()))
            {
                return TextReplaceExecutionResult.Failed;
            }

            if (targets.Any(t => _document.Range(t.Range.Start, t.Range.End).Text != (t.Item.From ?? string.Empty)))
            {
                return TextReplaceExecutionResult.StaleTargetMismatch;
            }

            UndoRecord? undoRecord = string.IsNullOrEmpty(undoRecordName) ? null : _document.Application.UndoRecord;
            undoRecord?.StartCustomRecord(undoRecordName);
            try
            {
                for (int i = targets.Count - 1; i >= 0; i--)
                {
                    _document.Range(targets[i].Range.Start, targets[i].Range.End).Text = targets[i].Item.To ?? string.Empty;
                }
            }
            finally
            {
                undoRecord?.EndCustomRecord();
            }

            return TextReplaceExecutionResult.Success;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Batch replace of {Count} items failed", items.Count);
            return TextReplaceExecutionResult.Failed;
        }
    }

    /// <summary>
    /// Inserts the HTML's content into paragraph index (zero-based): in place of the selection
    /// when the selection lies in that paragraph, else at the end of its text. Word reads the HTML
    /// from a temporary UTF-8 file, deleted afterwards.
    /// </summary>
    public void InsertHtml(string html, int index)
    {
        Range paragraph = GetParagraphRange(index);
        Range selection = _document.ActiveWindow.Selection.Range;
        Range target = selection.Start >= paragraph.Start && selection.End < paragraph.End
            ? selection
            : _document.Range(paragraph.End - 1, paragraph.End - 1);

        string tempFileName = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.html");
        File.WriteAllText(tempFileName, html ?? string.Empty, new UTF8Encoding(true));
        try
        {
            _document.Application.DefaultWebOptions().CheckIfOfficeIsHTMLEditor = false;
            object missing = Type.Missing;
            object no = false;
            target.InsertFile(tempFileName, ref missing, ref no, ref no, ref no);
        }
        finally
        {
            File.Delete(tempFileName);
        }
    }

    public string GetDocumentFilePath()
    {
        return _document.FullName;
    }

    /// <summary>
    /// The text of the main story, paragraphs ended by '\r'.
    /// </summary>
    public string GetDocumentText()
    {
        return _document.Content.Text;
    }

    /// <summary>
    /// The live document, unsaved edits included, as Word's flat-OPC WordprocessingML.
    /// </summary>
    public string GetOOXML()
    {
        return _document.WordOpenXML;
    }

    public string GetFilename()
    {
        return _document.Name;
    }

    public Document GetDocument()
    {
        return _document;
    }

    /// <summary>
    /// Word's range of paragraph paragraphIndex (zero-based), its mark included.
    /// </summary>
    private Range GetParagraphRange(int paragraphIndex)
    {
        return _document.Paragraphs[paragraphIndex + 1].Range;
    }

    private OffsetRange ToDocumentRange(ParagraphRange paragraphRange)
    {
        int paragraphStart = GetParagraphRange(paragraphRange.ParagraphIndex).Start;
        return new OffsetRange(paragraphStart + paragraphRange.Start, paragraphStart + paragraphRange.End);
    }

    /// <summary>
    /// Ranges sorted by start that do not overlap (touching is allowed).
    /// </summary>
    private static bool IsDisjoint(List<OffsetRange> sorted)
    {
        for (int i = 1; i < sorted.Count; i++)
        {
            if (sorted[i].Start < sorted[i - 1].End)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Deletes every piece but the first, from the last backwards, then writes to into the first.
    /// </summary>
    private void ReplacePieces(List<OffsetRange> sorted, string to)
    {
        for (int i = sorted.Count - 1; i > 0; i--)
        {
            _document.Range(sorted[i].Start, sorted[i].End).Text = string.Empty;
        }

        _document.Range(sorted[0].Start, sorted[0].End).Text = to ?? string.Empty;
    }
}
