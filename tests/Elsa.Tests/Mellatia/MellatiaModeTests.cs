using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using Elsa.Authentication.Cognito;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.MellatiaSaveForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Mellatia;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Renderer;
using Elsa.Services;
using Elsa.Services.AddinServices;
using Elsa.Services.Dispatcher;
using Elsa.Services.DocumentChunkService;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.MellatiaSavedContextService;
using Elsa.Services.SimilarArticleContextService;
using Elsa.Services.WebViewManager;
using Elsa.Tests.Integrations;
using Elsa.Tests.WebView;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elsa.Tests.Mellatia;

using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Mellatia mode, which this edition does not start: the parts the add-in makes in that mode, made
/// here as it makes them, with the hidden page answered by the test as the page would answer.
/// </summary>
[Collection("User data folders")]
public class MellatiaModeTests
{
    private static readonly ITokenProvider Tokens = new MockAuthenticationService().GetTokenProvider();

    private static CoreWebView2 PageOf(Control form)
    {
        var webView = form.Controls.OfType<WebView2>().Single();
        UiThread.PumpUntil(() => webView.CoreWebView2 != null);
        return webView.CoreWebView2!;
    }

    /// <summary>The payload of the request of this type the form dispatched to its page.</summary>
    private static JToken Request(CoreWebView2 page, string type)
    {
        UiThread.PumpUntil(() => page.ExecutedScripts.Any(s => s.Contains("\"" + type + "\"")));
        var script = page.ExecutedScripts.Single(s => s.Contains("\"" + type + "\""));
        var start = script.IndexOf("data: ", StringComparison.Ordinal) + 6;
        return JObject.Parse(script.Substring(start, script.Length - start - 3))["payload"]!;
    }

    /// <summary>
    /// The hidden web view service as ThisAddIn makes it in Mellatia mode, for a signed-in user of
    /// organisation "org-1"; returns its page, loaded and alive.
    /// </summary>
    private static CoreWebView2 StartHiddenWebview(Word.Document document, out IMellatiaUserInfoService userInfo)
    {
        // Forms that earlier tests left on their ended threads are closed: the service makes its
        // form on the thread of the first open form.
        foreach (var left in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.InvokeRequired).ToList())
            left.Dispose();
        try
        {
            // As the add-in's start-up makes the toast service (TryCreate): without WPF (Mono) in vain.
            ((Func<object>)Elsa.Services.ToastService.ToastService.GetInstance)();
        }
        catch (Exception)
        {
        }

        var viewer = new MellatiaViewer { Organizations = new MellatiaOrganizations { Items = [new MellatiaOrganization { Id = "org-1" }] } };
        // The user the sign-in gives (the sign-in itself is not part of these tests).
        var user = new MellatiaUserInfoService(false, Tokens, fallbackViewerFetcher: _ => Task.FromResult<MellatiaViewer?>(viewer));
        userInfo = user;
        HiddenWebviewService.Instantiate(() => new DocumentOperationService(document), MellatiaSavedContextService.GetInstance(), Tokens, user);
        var field = typeof(HiddenWebviewService).GetField("_mellatiaHiddenForm", BindingFlags.NonPublic | BindingFlags.Instance)!;
        UiThread.PumpUntil(() => field.GetValue(HiddenWebviewService.GetInstance()) != null && user.CurrentSelectedOrganization != null);
        var page = PageOf((Form)field.GetValue(HiddenWebviewService.GetInstance())!);
        page.RaiseWebMessageReceived("{\"type\":\"AlivePing\"}");
        return page;
    }

    [Fact]
    public void SavePanesRequest_IsSavedThroughTheHiddenPage_OrUpdatesTheDocumentTheWindowSavedBefore()
    {
        UiThread.Run(() =>
        {
            var document = new Word.Application().Documents.Add();
            document.Range(0, 0).Text = "第一条　目的";
            var window = document.ActiveWindow;
            var addIn = new WordAddIn();
            addIn.Start(document.Application);
            var hiddenPage = StartHiddenWebview(document, out var userInfo);
            try
            {
                var manager = new WebViewManagerService(addIn.CustomTaskPanes, new UserId.UserId("user"), new FormSettings(),
                    new ExceptionCatcher(), new MessageDispatcher(null, null), tokenProvider: Tokens, mellatiaUserInfoService: userInfo,
                    mellatiaSavedContextService: MellatiaSavedContextService.GetInstance());
                manager.OpenMellatiaSaveTaskPane(window.Hwnd);
                var form = manager.GetTaskPane<MellatiaSaveTaskPane>(window.Hwnd)!.SaveForm!;
                // The pane reads the active window's document from the running add-in, which only
                // an active (signed-in) add-in gives; here it is given that window's document.
                typeof(MellatiaSaveForm).GetField("_inputDocumentService", BindingFlags.NonPublic | BindingFlags.Instance)!
                    .SetValue(form, new DocumentOperationService(document));
                var savePage = PageOf(form);
                const string saveRequest = "{\"type\":\"RequestSaveDocumentInMellatia\",\"payload\":{\"documentName\":\"Contract.docx\",\"projectId\":\"p-1\"}}";

                savePage.RaiseWebMessageReceived(saveRequest);
                var save = Request(hiddenPage, MessageTypes.RequestSaveDocument);
                Assert.Equal(("org-1", "p-1", "Contract"), ((string?)save["organization_id"], (string?)save["project_id"], (string?)save["filename"]));
                using (var docx = WordprocessingDocument.Open(new MemoryStream(Convert.FromBase64String((string)save["docx"]!)), false))
                    Assert.Equal("第一条　目的", docx.MainDocumentPart!.Document.Body!.InnerText);
                hiddenPage.RaiseWebMessageReceived("{\"type\":\"ResponseSaveDocument\",\"hasError\":false,\"error\":null,\"payload\":{\"id\":\"d-1\",\"filename\":\"Contract\"}}");
                UiThread.PumpUntil(() => savePage.ExecutedScripts.Count(s => s.Contains(MessageTypes.SaveFinished)) == 1);

                // A window whose document was saved there (its saved context as the loader restores it).
                MellatiaSavedContextService.GetInstance().SetMellatiaSavedContext(window.Hwnd, "p-1", "d-1");
                savePage.RaiseWebMessageReceived(saveRequest);
                Assert.Equal("d-1", (string?)Request(hiddenPage, MessageTypes.RequestUpdateDocument)["document_id"]);
                hiddenPage.RaiseWebMessageReceived("{\"type\":\"ResponseUpdateDocument\",\"hasError\":false,\"error\":null,\"payload\":true}");
                UiThread.PumpUntil(() => savePage.ExecutedScripts.Count(s => s.Contains(MessageTypes.SaveFinished)) == 2);
            }
            finally
            {
                MellatiaSavedContextService.GetInstance().ClearMellatiaSavedContext(window.Hwnd);
                HiddenWebviewService.GetInstance().Dispose();
                addIn.Stop();
                document.Close();
            }
        });
    }

    [Fact]
    public void WindowsOoxml_IsChunkedThroughTheHiddenPage_AndASelectionGetsTheChunkItFallsIn()
    {
        using var server = new LocalServer();
        UiThread.Run(() =>
        {
            using var overlay = new OverlayVisibilityService();
            var document = new Word.Application().Documents.Add();
            document.Range(0, 0).Text = "第一条　目的\r第二条　定義\r第三条　適用";
            var window = document.ActiveWindow;
            var hiddenPage = StartHiddenWebview(document, out _);
            try
            {
                using var renderer = MellatiaRendererFactory.Create(window, server, overlay, [], new AddinDispatcherService());
                // As the add-in starts it for each window in Mellatia mode, then the window's document is read.
                using var chunks = new DocumentChunkService(renderer.DocumentDataService.OOXmlService, window.Hwnd);
                chunks.Start();
                _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);

                // The page has the OOXML chunked by the server.
                var xml = (string)Request(hiddenPage, MessageTypes.RequestDocumentChunk)["xml"]!;
                var answer = Task.Run(() => server.RequestChunksAsync(xml)).Result;
                hiddenPage.RaiseWebMessageReceived(JsonConvert.SerializeObject(new { type = MessageTypes.ResponseDocumentChunk, payload = new { chunks = answer } }));
                UiThread.PumpUntil(() => chunks.GetChunks(window.Hwnd).Count == 3);

                document.Range(9, 11).Select();
                var services = new DocumentServices(renderer, renderer.ViewPortDetectorService, renderer.DocumentDataService, document,
                    null, null!, null, null, null!);
                var context = new SimilarArticleContextService().TryBuildContext(window.Selection, services, chunks.GetChunks(window.Hwnd));
                Assert.Equal((7, 14, "第二条　定義\r"), (context!.Start, context.End, context.Text));
            }
            finally
            {
                HiddenWebviewService.GetInstance().Dispose();
                document.Close();
            }
        });
    }
}
