using Elsa.Services.DocumentOperationService;
using Elsa.Services.NumberingSequenceCheckService;
using Elsa.Services.OOXmlParserService;
using Elsa.Tests.WebView;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace Elsa.Tests.Checks;

/// <summary>
/// The numbering check as its pane's form calls it: the document's OOXML parsed, checked, and an
/// issue fixed in the document open in the Word stand-in.
/// </summary>
public class NumberingSequenceCheckTests
{
    [Fact]
    public void NumberingCheck_ReportsASkippedArticleNumber_AndItsFixRenumbersIt()
    {
        UiThread.Run(() =>
        {
            var document = new Application().Documents.Add();
            document.Range(0, 0).Text = "第1条 目的\r本契約の目的を定める。\r第2条 定義\r第4条 期間";
            var operations = new DocumentOperationService(document);
            INumberingSequenceCheckService service = new NumberingSequenceCheckService();
            NumberingSequenceCheckResult Check() =>
                service.Check(new OOXmlParserService().ParseOOXmlAsync(operations.GetOOXML()).GetAwaiter().GetResult()!.Value);

            var issue = Assert.Single(Check().Issues);
            Assert.Equal(("第4条", 4, 3, "第3条", true), (issue.ActualText, issue.Actual, issue.Expected, issue.ReplacementText, issue.CanAutoFix));

            service.FixIssue(operations.GetDocument(), issue);

            Assert.Equal("第3条 期間\r", document.Paragraphs[4].Range.Text);
            Assert.Empty(Check().Issues);
            document.Close(WdSaveOptions.wdDoNotSaveChanges);
        });
    }
}
