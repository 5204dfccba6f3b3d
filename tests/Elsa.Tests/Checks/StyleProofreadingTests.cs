using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.OOXmlParserService;
using Elsa.Services.StyleProofreading;
using Elsa.Tests.WebView;
using Microsoft.Office.Interop.Word;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Elsa.Tests.Checks;

/// <summary>
/// The style check as its pane's form calls it: the document's OOXML checked against the
/// settings, and an issue fixed in the document open in the Word stand-in.
/// </summary>
public class StyleProofreadingTests
{
    /// <summary>
    /// Only the second article has an explicit East Asian font, and it differs from the body font
    /// in the settings. The first article has no explicit font and is not reported.
    /// </summary>
    [Fact]
    public void StyleProofreading_FindsAWronglyStyledArticle_AndItsFixGivesItTheExpectedFont()
    {
        var path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + ".docx");
        using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            package.AddMainDocumentPart().Document = new W.Document(new W.Body(
                new W.Paragraph(new W.Run(new W.Text("第1条 目的"))),
                new W.Paragraph(new W.Run(new W.RunProperties(new W.RunFonts { EastAsia = "ＭＳ ゴシック" }), new W.Text("第2条 定義")))));
        }

        UiThread.Run(() =>
        {
            var document = new Application().Documents.Open(path);
            var operations = new DocumentOperationService(document);
            IStyleProofreadingService service = new StyleProofreadingService();
            var settings = new StyleProofreadingSettings { Body = { JapaneseFontName = "ＭＳ 明朝" } };
            // The OOXML is read and parsed again on each call, so the second check sees the
            // document as the fix left it.
            StyleProofreadingResult Check()
            {
                var ooxml = operations.GetOOXML();
                var parsed = new OOXmlParserService().ParseOOXmlAsync(ooxml).GetAwaiter().GetResult();
                return service.CheckAsync(ooxml, settings, parsed, null, null, default).GetAwaiter().GetResult();
            }

            var issue = Assert.Single(Check().Issues);
            Assert.Equal(("第2条", "第2条 定義", "ＭＳ ゴシック", "ＭＳ 明朝"), (issue.ArticleLabel, issue.Text, issue.Actual, issue.Expected));

            service.FixIssue(operations.GetDocument(), issue);

            // Word's paragraph collection is 1-based, so [2] is "第2条 定義".
            Assert.Equal("ＭＳ 明朝", document.Paragraphs[2].Range.Font.NameFarEast);
            // After the fix, nothing is left to report.
            Assert.Empty(Check().Issues);
            document.Close(WdSaveOptions.wdDoNotSaveChanges);
        });
    }
}
