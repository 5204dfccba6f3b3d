using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Renderer;
using Elsa.Services.Dispatcher;
using Elsa.Services.NotationUnifyService;
using Elsa.Services.WebViewManager;
using Elsa.Tests.Integrations;
using Elsa.Tests.Renderer;
using Elsa.Tests.WebView;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using Xunit;
using WordApp = Microsoft.Office.Interop.Word;

namespace Elsa.Tests.Panes;

/// <summary>
/// The notation unify check pane opened as the menu opens it, over a window whose renderer and pane
/// share one rule file store (as the add-in hands it on); the checks go to the server stand-in.
/// </summary>
[Collection("User data folders")]
public class NotationUnifyRuleFileTests
{
    /// <summary>
    /// CSV header (wrong notation, correct notation, message), ended with CRLF like the rows the
    /// tests append.
    /// </summary>
    private const string Header = "誤表記,正表記,メッセージ\r\n";

    /// <summary>
    /// Opens a two-paragraph document that contains "目的" and "ちゃんと", the words the uploaded rules
    /// target, then hands body the pane's page and the shared store.
    /// </summary>
    private static void WithPane(Action<CoreWebView2, NotationUnifyRuleFileStore> body)
    {
        string path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + ".docx");
        using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            package.AddMainDocumentPart().Document = new Document(new Body(
                new Paragraph(new Run(new Text("この法律は、目的を定める。"))), new Paragraph(new Run(new Text("ちゃんと定める。")))));

        UiThread.Run(() =>
        {
            using var server = new LocalServer();
            using var overlay = new OverlayVisibilityService();
            // A fresh folder per run, so each test starts with no rule files.
            using var store = new NotationUnifyRuleFileStore(Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N")));
            var document = new WordApp.Application().Documents.Open(path);
            var addIn = new WordAddIn();
            addIn.Start(document.Application);
            try
            {
                var window = document.ActiveWindow;
                // The renderer and the manager get the same store instance. A rule uploaded
                // through the pane is therefore what the check uses.
                using var renderer = MellatiaRendererFactory.Create(window, server, overlay, new[] { Feature.NotationUnify },
                    new AddinDispatcherService(), notationUnifyRuleFileStore: store);
                var manager = new WebViewManagerService(addIn.CustomTaskPanes, new UserId.UserId("user"), new FormSettings(),
                    new ExceptionCatcher(), new MessageDispatcher(null, null), notationUnifyRuleFileStore: store);
                manager.OpenNotationUnifyCheckTaskPane(window, renderer.LintPlugin, renderer.DocumentOperationService,
                    renderer.NumberingPlugin, renderer.NotationUnifyPluginIfEnabled!);
                // Not awaited; the pump below waits until the virtual paragraphs exist, because
                // the check runs over them.
                _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);
                RendererTests.PumpUntil(() => renderer.DocumentDataService.VirtualParagraphs != null);
                body(PaneOverlay.PageOf(manager.GetTaskPane<WebViewFormTaskPane>(window.Hwnd)!), store);
                // Forms close before the add-in stops and the document closes.
                manager.CloseAllForms(null);
            }
            finally
            {
                addIn.Stop();
                document.Close(WordApp.WdSaveOptions.wdDoNotSaveChanges);
            }
        });
    }

    private static JToken Upload(CoreWebView2 page, string csv)
    {
        page.RaiseWebMessageReceived(new JObject
        {
            ["type"] = "upload_notation_unify_rule_file",
            ["payload"] = new JObject { ["messageId"] = 7, ["fileName"] = "rules.csv", ["contentBase64"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(csv)) },
        }.ToString());
        // Single requires exactly one upload answer, so each test may upload only once. The answer
        // must echo messageId 7 to pair with the request.
        var answer = page.PostedWebMessages.Select(JObject.Parse).Single(m => (string?)m["type"] == "upload_notation_unify_rule_file")["payload"]!;
        Assert.Equal(7, (int)answer["messageId"]!);
        return answer;
    }

    private static string[] Check(CoreWebView2 page, int messageId)
    {
        page.RaiseWebMessageReceived("{\"type\":\"check\",\"payload\":{\"messageId\":" + messageId + "}}");
        JObject? answer = null;
        // Waits for the answer carrying this messageId, so results from an earlier check are never
        // taken for this one.
        RendererTests.PumpUntil(() => (answer = page.PostedWebMessages.Select(JObject.Parse)
            .FirstOrDefault(m => (string?)m["type"] == "check" && (int)m["payload"]!["messageId"]! == messageId)) != null);
        // Sorted by text, so the assertion doesn't depend on the order the results arrive in.
        return answer!["payload"]!["results"]!.Select(r => (string)r["text"]!).OrderBy(t => t).ToArray();
    }

    [Fact]
    public void UploadingARuleFile_MakesTheCheckFindItsRules_UntilItIsDeactivated()
    {
        WithPane((page, store) =>
        {
            // The second rule is quoted and has no message column; the check below still finds it.
            var id = (string)Upload(page, Header + "目的,目標,「目標」に統一します。\r\n\"ちゃんと\",きちんと\r\n")["file"]!["id"]!;

            Assert.Equal(new[] { "ちゃんと", "目的" }, Check(page, 1));

            // Deactivation keeps the file stored, but its rules no longer take part in the check.
            page.RaiseWebMessageReceived("{\"type\":\"toggle_notation_unify_rule_file\",\"payload\":{\"id\":\"" + id + "\",\"active\":false}}");
            Assert.Empty(Check(page, 2));
        });
    }

    [Fact]
    public void UploadingACsvWithNoRule_AnswersAnErrorAndSavesNothing()
    {
        WithPane((page, store) =>
        {
            // A row with an empty wrong notation is no rule, so the upload answers an error and
            // the store stays empty.
            Assert.NotNull((string?)Upload(page, Header + ",目標\r\n")["error"]);
            Assert.Empty(store.List());
        });
    }
}
