using System;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Overlay;
using Elsa.Plugins.LintPlugin;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Renderer;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.WebViewManager;
using Elsa.Tests.Integrations;
using Elsa.Tests.Panes;
using Elsa.Tests.WebView;
using Newtonsoft.Json.Linq;
using Xunit;
using WordApp = Microsoft.Office.Interop.Word;

namespace Elsa.Tests.Checks;

/// <summary>
/// The lint routes of the check pane, opened through WebViewManagerService as the proofreading-assist
/// menu opens them, with the lint plugin of the window's renderer checking against the server stand-in.
/// </summary>
[Collection("User data folders")]
public class LintRouteTests
{
    /// <summary>
    /// One document serves all four routes. 甲 and 乙 are used again after being defined, but 丙
    /// appears only in its own definition, so only 丙 is unused. 子供 and 子ども are the variant pair,
    /// and ちゃんと is the missed correction.
    /// </summary>
    [Fact]
    public void LintRoutes_EachAnswerTheirOwnFindings_AndTheDefinitionRouteListsTheDefinitions()
    {
        WithCheckPanes(new[]
        {
            "株式会社Ａ（以下「甲」という。）と株式会社Ｂ（以下「乙」という。）は、株式会社Ｃ（以下「丙」という。）の件で契約する。",
            "甲は、子供の費用を負担する。", "乙は、子どもの養育をちゃんと行う。",
        }, (manager, check) =>
        {
            Assert.Equal(new[] { "ちゃんと" }, check(manager.OpenMissedCorrectionTaskPane).Select(r => (string?)r["text"]));
            Assert.Equal(new[] { "子供", "子ども" }, check(manager.OpenOrthographicVariationTaskPane).Select(r => (string?)r["text"]));
            var definitions = check(manager.OpenDefinitionTaskPane);
            Assert.Equal(new[] { "甲", "乙", "丙" }, definitions.Select(r => (string?)r["text"]));
            // Popover keys number the definitions in document order, starting at 0.
            Assert.Equal(new[] { "Definition:0", "Definition:1", "Definition:2" }, definitions.Select(r => (string?)r["popoverKey"]));
            Assert.Equal(new[] { "丙" }, check(manager.OpenUnusedDefinitionTaskPane).Select(r => (string?)r["text"]));
        });
    }

    /// <summary>
    /// Articles 1 to 3 exist. The last paragraph cites 第2条, which resolves, and 第9条, which has no
    /// article, so only 第9条 is reported.
    /// </summary>
    [Fact]
    public void UnlinkedNumberingAnchorsRoute_AnswersOnlyTheReferencesWhoseArticleIsMissing()
    {
        WithCheckPanes(new[] { "第1条　目的を定める。", "第2条　範囲を定める。", "第3条　期間を定める。", "第2条及び第9条を参照する。" },
            (manager, check) => Assert.Equal(new[] { "第9条" },
                check(manager.OpenUnlinkedNumberingAnchorsTaskPane).Select(r => (string?)r["text"])));
    }

    /// <summary>
    /// Opens a .docx of the given paragraphs with the window's renderer, and hands the body a check
    /// that opens a route's pane, sends it the page's check message and returns its results.
    /// </summary>
    private static void WithCheckPanes(string[] paragraphs,
        Action<WebViewManagerService, Func<Action<WordApp.Window, LintPlugin, IDocumentOperationService, NumberingPlugin>, JToken[]>> body)
    {
        // Each call gets its own file name, so tests can run one after another against one root
        // without sharing a document.
        string path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + ".docx");
        using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            package.AddMainDocumentPart().Document = new Document(new Body(
                paragraphs.Select(text => new Paragraph(new Run(new Text(text))))));
        }

        UiThread.Run(() =>
        {
            using var server = new LocalServer();
            using var overlay = new OverlayVisibilityService();
            var document = new WordApp.Application().Documents.Open(path);
            var addIn = new WordAddIn();
            addIn.Start(document.Application);
            var window = document.ActiveWindow;
            using var renderer = MellatiaRendererFactory.Create(window, server, overlay, []);
            // The render is started but not awaited. Its work runs on this UI thread, so the pump
            // below both drives it and waits until every paragraph has been read.
            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);
            UiThread.PumpUntil(() => renderer.DocumentDataService.VirtualParagraphs?.Count == paragraphs.Length);
            var manager = new WebViewManagerService(addIn.CustomTaskPanes, new UserId.UserId("user"),
                new FormSettings(), new ExceptionCatcher(), new MessageDispatcher(null, null));

            // Opens a route's pane and sends the page a check request (messageId 7). It then waits
            // for the page's reply and returns the reply's results.
            JToken[] Check(Action<WordApp.Window, LintPlugin, IDocumentOperationService, NumberingPlugin> open)
            {
                open(window, renderer.LintPlugin, renderer.DocumentOperationService, renderer.NumberingPlugin);
                var page = PaneOverlay.PageOf(manager.GetTaskPane<WebViewFormTaskPane>(window.Hwnd)!);
                page.RaiseWebMessageReceived("{\"type\":\"check\",\"payload\":{\"messageId\":7}}");
                JObject? answer = null;
                // The page may post other messages first, so only the last message of type "check"
                // counts as the answer.
                UiThread.PumpUntil(() => (answer = page.PostedWebMessages.Select(JObject.Parse)
                    .LastOrDefault(m => (string?)m["type"] == "check")) != null, 30);
                // The form is closed before returning, so the next route's check reads its answer
                // from a pane it opened itself.
                manager.CloseCheckForm(window);
                return answer!["payload"]!["results"]!.ToArray();
            }

            body(manager, Check);
            addIn.Stop();
            document.Close(WordApp.WdSaveOptions.wdDoNotSaveChanges);
        });
    }
}
