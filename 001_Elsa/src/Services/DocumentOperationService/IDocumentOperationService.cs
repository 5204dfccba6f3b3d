/*
 * Declares operations on the current Word document: selecting text by paragraph index and offsets,
 * replacing text one range at a time or in batches, inserting HTML at an index, and reading the
 * document's path, text, OOXML, name and interop object.
 */
using System.Collections.Generic;
using Elsa.Models;
using Elsa.Forms.Messages;
using Microsoft.Office.Interop.Word;
using System.Linq;

namespace Elsa.Services.DocumentOperationService;

public interface IDocumentOperationService
{
    void SelectRangeInParagraph(int paragraphIndex, int start, int end);
    void SelectWholeParagraph(int paragraphIndex);
    void SelectRangeByRangeInParagraph(int start, int end);

    void SelectBlockInParagraph(int rangeStart);
    bool ReplaceText(SplittedOffsetRange ranges, string to, string from);
    /// <summary>
    /// Unlike the bool of ReplaceText, the result separates a stale target (StaleTargetMismatch)
    /// from other failures (Failed).
    /// </summary>
    TextReplaceExecutionResult ReplaceTextWithResult(SplittedOffsetRange ranges, string to, string from);

    bool BatchReplaceText(List<BatchReplaceTextMessageItem> items);
    TextReplaceExecutionResult BatchReplaceTextWithResult(List<BatchReplaceTextMessageItem> items);
    /// <summary>
    /// The overloads add, in turn, whether the revision view is adjusted and then a name for the
    /// undo record.
    /// </summary>
    TextReplaceExecutionResult BatchReplaceTextWithResult(
        List<BatchReplaceTextMessageItem> items,
        bool adjustRevisionView);
    TextReplaceExecutionResult BatchReplaceTextWithResult(
        List<BatchReplaceTextMessageItem> items,
        bool adjustRevisionView,
        string undoRecordName);

    void InsertHtml(string html, int index);

    /// <summary>
    /// 現在のドキュメントの FilePath を返す
    /// </summary>
    string GetDocumentFilePath();

    /// <summary>
    /// ドキュメント内容を文字列で返す
    /// </summary>
    string GetDocumentText();

    /// <summary>
    /// ドキュメント内容をOOXMLで返す
    /// </summary>
    string GetOOXML();

    /// <summary>
    /// ドキュメント名を返す
    /// </summary>
    string GetFilename();

    /// <summary>
    /// ドキュメントオブジェクトを返す
    /// </summary>
    Document GetDocument();
}

/// <summary>
/// The three outcomes a replace call with a result can report.
/// </summary>
public enum TextReplaceExecutionResult
{
    Success,
    StaleTargetMismatch,
    Failed
}
