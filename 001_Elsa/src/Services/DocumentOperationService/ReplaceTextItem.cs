/*
 * Holds one replacement: a paragraph range together with the To text that should take its place.
 */
using Elsa.Models;
using System.Windows;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Services.DocumentOperationService;

/// <summary>替换项：段落范围与替换后的文字。</summary>
public class ReplaceTextItem
{
    public ParagraphRange ParagraphRange { get; set; }
    public string To { get; set; }
}
