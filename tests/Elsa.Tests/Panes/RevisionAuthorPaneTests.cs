using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Elsa.Forms.Messages;
using Elsa.Forms.RevisionAuthorChange;
using Elsa.Lib;
using Elsa.Tests.WebView;
using Newtonsoft.Json.Linq;
using WordHost;
using Xunit;
using WordApp = Microsoft.Office.Interop.Word;

namespace Elsa.Tests.Panes;

[Collection("User data folders")]
public class RevisionAuthorPaneTests
{
    /// <summary>A .docx whose one paragraph holds "Hello " and a tracked insertion "world" by Alice.</summary>
    private static string WriteDocumentWithAlicesInsertion()
    {
        string path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + ".docx");
        using var package = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        package.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(
            new Run(new Text("Hello ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
            new InsertedRun(new Run(new Text("world"))) { Id = "1", Author = "Alice", Date = new DateTime(2024, 5, 3, 0, 0, 0, DateTimeKind.Utc) })));
        return path;
    }

    [Fact]
    public void RevisionAuthorPane_RenamesATrackedChangesAuthorAsThePageAsks()
    {
        string path = WriteDocumentWithAlicesInsertion();

        UiThread.Run(() =>
        {
            var document = new WordApp.Application().Documents.Open(path);
            using var pane = new AuthorChangerTaskPane(new UserId.UserId("user"), document, new ExceptionCatcher(), new MessageDispatcher(null, null), 0);
            var page = PaneOverlay.PageOf(pane);
            // The page asks for the authors. (The pane also sends them once its navigation completes,
            // but under Mono that continuation is posted to the first UI thread the tests made, so it
            // is not waited for here.)
            page.RaiseWebMessageReceived("{\"type\":\"getRevisionAuthors\"}");
            var authors = page.PostedWebMessages.Select(m => JObject.Parse(m)).Last(m => (string?)m["type"] == "revisionAuthors");
            Assert.Equal(new[] { "Alice" }, authors["payload"]!["authors"]!.Values<string>());

            page.RaiseWebMessageReceived("{\"type\":\"changeRevisionAuthor\",\"payload\":{\"targetAuthors\":[\"Alice\"],\"newAuthor\":\"Carol\"}}");

            // The first status is the rename's. (Under Mono the result toast that follows is WPF and
            // cannot load, so the form reports that as a second, failed status; not checked here.)
            var status = page.PostedWebMessages.Select(m => JObject.Parse(m)).First(m => (string?)m["type"] == "changeRevisionAuthorStatus");
            Assert.True((bool)status["payload"]!["success"]!);
            Assert.Equal("Changed the author of 1 revisions.", (string?)status["payload"]!["message"]);
            Assert.Contains("w:author=\"Carol\"", document.WordOpenXML);
            Assert.DoesNotContain("w:author=\"Alice\"", document.WordOpenXML);
            Assert.Equal("Hello world\r", document.Content.Text);

            document.Save();
            document.Close(WordApp.WdSaveOptions.wdDoNotSaveChanges);
        });

        using var saved = WordprocessingDocument.Open(path, false);
        var insertion = Assert.Single(saved.MainDocumentPart!.Document.Body!.Descendants<InsertedRun>());
        Assert.Equal("Carol", insertion.Author!.Value);
        Assert.Equal("world", insertion.InnerText);
    }

    [Fact]
    public void RevisionAuthorPane_ClosePanel_ClosesThePaneInTheAddIn()
    {
        string path = WriteDocumentWithAlicesInsertion();

        UiThread.Run(() =>
        {
            var host = new AddInHost(new StringWriter());
            host.OpenDocument(path);
            try
            {
                host.StartAddIn(typeof(ThisAddIn));
                var addIn = ThisAddIn.Instance!;
                // Past the licence check, as a passed activation goes on.
                typeof(ThisAddIn).GetProperty(nameof(ThisAddIn.AddinActive))!.SetValue(addIn, true);
                typeof(ThisAddIn).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(addIn, null);
                var manager = addIn.GetAddinServices()!.WebViewManagerService;
                var window = host.Word!.ActiveWindow;
                // As the vertical menu's comment entry opens it.
                manager.OpenAuthorChangerTaskPane(window, host.Word.ActiveDocument);
                var pane = manager.GetTaskPane<AuthorChangerTaskPane>(window.Hwnd)!;

                PaneOverlay.PageOf(pane).RaiseWebMessageReceived("{\"type\":\"closePanel\"}");

                Assert.Null(manager.GetTaskPane<AuthorChangerTaskPane>(window.Hwnd));
            }
            finally
            {
                host.Stop();
            }
        });
    }
}
