using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.IndentFormatterService;
using Elsa.Services.WebViewManager;
using Elsa.Tests.WebView;
using Xunit;
using WordApp = Microsoft.Office.Interop.Word;

namespace Elsa.Tests.Panes;

/// <summary>
/// The indent pane (the outline page's indent route) setting the indents of a contract's articles
/// (条) and paragraphs (項) in the Word stand-in, at its 10.5 pt Normal font.
/// </summary>
[Collection("User data folders")]
public class IndentPaneTests
{
    /// <summary>
    /// Five paragraphs: article 1's heading, an unnumbered sentence, paragraph ２, article 2's
    /// heading and paragraph ２. Indents reads them in this order.
    /// </summary>
    private static WordApp.Document OpenContract()
    {
        string path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + ".docx");
        using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            package.AddMainDocumentPart().Document = new Document(new Body(
                new[] { "第1条（目的）", "本契約の目的を定める。", "２　乙はこれに従う。", "第2条（期間）", "２　期間は一年とする。" }
                    .Select(text => new Paragraph(new Run(new Text(text))))));
        }

        return new WordApp.Application().Documents.Open(path);
    }

    /// <summary>
    /// Word's paragraph collection is 1-based. Rounding to two decimals lets converted lengths
    /// compare exactly, e.g. 25.4 mm as 72 pt.
    /// </summary>
    private static (float Left, float FirstLine)[] Indents(WordApp.Document document) => Enumerable.Range(1, 5)
        .Select(i => document.Paragraphs[i].Range.ParagraphFormat)
        .Select(format => ((float)Math.Round(format.LeftIndent, 2), (float)Math.Round(format.FirstLineIndent, 2))).ToArray();

    [Fact]
    public void IndentPane_ApplyIndentSettings_SetsTheIndentsOfEachNumberingType()
    {
        UiThread.Run(() =>
        {
            var document = OpenContract();
            var addIn = new WordAddIn();
            addIn.Start(document.Application);
            try
            {
                var manager = new WebViewManagerService(addIn.CustomTaskPanes, new UserId.UserId("user"),
                    new FormSettings(), new ExceptionCatcher(), new MessageDispatcher(null, null));
                manager.OpenIndentTaskPane(document.ActiveWindow, new DocumentOperationService(document));
                var page = PaneOverlay.PageOf(manager.GetTaskPane<WebViewFormTaskPane>(document.ActiveWindow.Hwnd)!);

                page.RaiseWebMessageReceived("{\"type\":\"ApplyIndentSettings\",\"payload\":{\"items\":["
                    + "{\"numberingType\":\"paragraph_decimal\",\"indentLeft\":2,\"indentUnit\":\"char\",\"specialIndent\":1,\"specialIndentType\":\"hanging\"},"
                    + "{\"numberingType\":\"jou\",\"indentLeft\":25.4,\"indentUnit\":\"mm\",\"specialIndent\":12.7,\"specialIndentType\":\"first_line\"}]}}");

                // 項: 2 characters, hanging by 1; 条: 25.4 mm (72 pt), first line 12.7 mm (36 pt).
                UiThread.PumpUntil(() => Indents(document)[2] == (21f, -10.5f));
                // Both headings get 72/36. The plain sentence keeps 0/0. Both 項 get 2 × 10.5 = 21
                // pt left and one 10.5 pt character hanging, which Word holds as a first-line
                // indent of -10.5.
                Assert.Equal(new[] { (72f, 36f), (0f, 0f), (21f, -10.5f), (72f, 36f), (21f, -10.5f) }, Indents(document));
            }
            finally
            {
                // Runs even when an assertion fails: the add-in stops first, then the document
                // closes unsaved.
                addIn.Stop();
                document.Close(WordApp.WdSaveOptions.wdDoNotSaveChanges);
            }
        });
    }

    [Fact]
    public void IndentFormatter_ItemOfANumberingTypeTheDocumentLacks_ChangesNothing()
    {
        UiThread.Run(() =>
        {
            var document = OpenContract();
            // The contract has no paragraph of numbering type "shou", so this item matches
            // nothing.
            var applied = new IndentFormatterService(document).ApplyIndentSettingsAsync(new[]
            {
                new ApplyIndentSettingsItem { NumberingType = "shou", IndentLeft = 3, IndentUnit = "pt", SpecialIndent = 3 },
            });
            // Pumped instead of blocked on, so work the task posts to this UI thread can still
            // run.
            UiThread.PumpUntil(() => applied.IsCompleted);

            // GetResult rethrows anything the formatter threw, so such a failure fails the test.
            applied.GetAwaiter().GetResult();
            Assert.All(Indents(document), indent => Assert.Equal((0f, 0f), indent));
            document.Close(WordApp.WdSaveOptions.wdDoNotSaveChanges);
        });
    }
}
