using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Elsa.Forms.PassiveVoiceForm;
using Elsa.Servers;
using Elsa.Tests.WebView;
using Newtonsoft.Json.Linq;
using WordHost;
using Xunit;

namespace Elsa.Tests.Panes;

/// <summary>
/// The add-in started as host/WordHost starts it, past the licence check as a passed activation
/// goes on, with the server stand-in where its settings point.
/// </summary>
[Collection("User data folders")]
public class PassiveVoicePaneTests
{
    [Fact]
    public void ActivatedWindow_HasItsRenderer_AndThePassiveVoicePaneAnswersTheDocumentsPassiveForms()
    {
        string path = Path.Combine(TemporaryHome.Root, "passive.docx");
        using (var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("この契約は甲乙間で締結される。")))));
        using var server = StandInServer.Start(new Uri(ConfigurationManager.AppSettings["ElsaServerUrl"]).Port, Path.Combine(TemporaryHome.Root, "passive-server"));

        UiThread.Run(() =>
        {
            var host = new AddInHost(new StringWriter());
            host.OpenDocument(path);
            try
            {
                host.StartAddIn(typeof(ThisAddIn));
                host.LoadRibbon();
                var addIn = ThisAddIn.Instance!;
                // Reflection sets AddinActive and calls the non-public OnActivated, as a passed
                // activation does. Renaming either member breaks this only at run time.
                typeof(ThisAddIn).GetProperty(nameof(ThisAddIn.AddinActive))!.SetValue(addIn, true);
                typeof(ThisAddIn).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(addIn, null);
                var renderer = addIn.GetAddinServices()!.ActiveWindowRenderer;
                Assert.NotNull(renderer);
                // The pane needs the document's virtual paragraphs, so the test waits for them
                // before opening it.
                UiThread.PumpUntil(() => renderer!.DocumentDataService.VirtualParagraphs != null);

                host.Call(RibbonCall.Parse("OnBtnOpenPassiveVoiceTaskPane"));
                var pane = addIn.GetAddinServices()!.WebViewManagerService.GetTaskPane<PassiveVoiceTaskPane>(host.Word!.ActiveWindow.Hwnd)!;
                var page = PaneOverlay.PageOf(pane);
                page.RaiseWebMessageReceived("{\"type\":\"JsGetDocumentBodyForPassiveVoice\"}");

                JObject? body = null;
                // Takes the last body message, the newest answer to the request above.
                UiThread.PumpUntil(() => (body = page.PostedWebMessages.ToList().Select(JObject.Parse).LastOrDefault(m => (string?)m["type"] == "HostPassiveVoiceBody")) != null);
                // The one sentence holds a single passive form.
                var lint = Assert.Single(body!["payload"]!["lints"]!);
                Assert.Equal("締結される", (string?)lint["word"]);
                // Nothing the host ran on the add-in's behalf may have failed.
                Assert.Equal(0, host.Failures);
            }
            finally
            {
                host.Stop();
            }
        });
    }
}
