using System;
using System.IO;
using System.Linq;
using Elsa.Authentication.Storage;
using Elsa.Forms.Messages;
using Elsa.Forms.PasswordListForm;
using Elsa.Lib;
using Elsa.Tests.Panes;
using Elsa.Tests.WebView;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elsa.Tests.PasswordStore;

/// <summary>
/// Tests in this collection never run in parallel, so they do not share the user data folder at the
/// same time.
/// </summary>
[Collection("User data folders")]
public class PasswordListPaneTests
{
    [Fact]
    public void PasswordListPane_ListsASavedPassword_AndDeletesItWhenThePageAsks_EvenWithItsDocumentGone()
    {
        string folder = Path.Combine(TemporaryHome.Root, "docs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "Contract.docx");
        File.WriteAllText(path, "encrypted " + Guid.NewGuid());
        var store = new DpapiPasswordStore();
        store.Upsert(path, DocumentPasswordKind.OpenPassword, "s3cret");
        // The file is deleted after its password is saved, so listing and deleting must work from
        // the stored record alone.
        File.Delete(path);

        UiThread.Run(() =>
        {
            using var pane = new PasswordListTaskPane(new UserId.UserId("user"), store, new ExceptionCatcher(), new MessageDispatcher(null, null), 0);
            var page = PaneOverlay.PageOf(pane);
            UiThread.PumpUntil(() => page.Source != "about:blank");
            page.RaiseWebMessageReceived("{\"type\":\"requestPasswordList\"}");

            var state = JObject.Parse(page.PostedWebMessages[0]);
            Assert.Equal("passwordListState", (string?)state["type"]);
            var item = state["payload"]!["items"]!.Single(i => (string?)i["filePath"] == path);
            Assert.Equal("Contract.docx", (string?)item["fileName"]);
            Assert.Equal("OpenPassword", (string?)item["kind"]);
            // The posted state names the file and kind of password but never carries the password
            // itself.
            Assert.DoesNotContain("s3cret", page.PostedWebMessages[0]);

            // The delete request is keyed by the id the page was given, not by the file path.
            page.RaiseWebMessageReceived(new JObject { ["type"] = "deletePassword", ["payload"] = new JObject { ["id"] = item["id"] } }.ToString());

            var after = JObject.Parse(page.PostedWebMessages.Last());
            Assert.DoesNotContain(after["payload"]!["items"]!, i => (string?)i["filePath"] == path);
            Assert.DoesNotContain(store.ListRecords(), r => r.FilePath == path);
        });
    }
}
