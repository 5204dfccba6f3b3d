using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Forms.BoxForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.BoxIntegrationService;
using Elsa.Tests.Integrations;
using Elsa.Tests.Panes;
using Elsa.Tests.WebView;
using Microsoft.Web.WebView2.Core;
using WordHost;
using Xunit;

namespace Elsa.Tests.Box;

/// <summary>
/// The Box pane made as the add-in makes it, in a running add-in, over the server stand-in: the
/// first sign-in from the redirect's code, and the page's calls through the form's host object.
/// </summary>
[Collection("User data folders")]
public class BoxSignInTests
{
    [Fact]
    public void RetrieveToken_ExchangesTheRedirectCode_AndListsTheBoxFolder()
    {
        WithBoxPane((server, page) =>
        {
            Directory.CreateDirectory(Path.Combine(server.DataFolder, "box"));
            File.WriteAllText(Path.Combine(server.DataFolder, "box", "Contract.docx"), "x");
            new BoxCredentialsStorage().SaveCredentials("client-id", "client-secret");

            page.RaiseWebMessageReceived("{\"type\":\"RetrieveToken\",\"code\":\"code-" + Guid.NewGuid().ToString("N") + "\",\"state\":\"state-1\"}");

            UiThread.PumpUntil(() => page.ExecutedScripts.Any(s => s.Contains("H.BoxShowFolder")));
            Assert.Contains("\"name\":\"Contract.docx\"", page.ExecutedScripts.First(s => s.Contains("H.BoxShowFolder")));
            Assert.NotNull(new BoxTokenStorage().GetRefreshToken());
        });
    }

    [Fact]
    public void PageCall_ThroughTheBoxHostObject_ReachesTheForm()
    {
        WithBoxPane((_, page) =>
        {
            var box = page.HostObjects["box"];

            var call = (Task)box.GetType().InvokeMember("SetBoxApiCredentials", BindingFlags.InvokeMethod, null, box, ["client-2", "secret-2"]);

            UiThread.PumpUntil(() => call.IsCompleted);
            Assert.Equal("client-2", new BoxCredentialsStorage().GetClientId());
        });
    }

    /// <summary>
    /// Starts the add-in, shows the Box pane's form (over Word the pane puts it on screen through
    /// user32) and runs the body once the form is the page's host object.
    /// </summary>
    private static void WithBoxPane(Action<LocalServer, CoreWebView2> body)
    {
        using var server = new LocalServer();
        using var service = new BoxIntegrationHttpService(server);
        new BoxCredentialsStorage().ClearCredentials();
        new BoxTokenStorage().ClearTokens();
        string start = Path.Combine(TemporaryHome.Root, "box-sign-in.txt");
        File.WriteAllText(start, "第1条\n");

        UiThread.Run(() =>
        {
            var host = new AddInHost(new StringWriter());
            try
            {
                host.OpenDocument(start);
                host.StartAddIn(typeof(Elsa.ThisAddIn));
                using var pane = new BoxTaskPane(new UserId.UserId("user"), new ExceptionCatcher(), new MessageDispatcher(null, null), service, 0) { Dock = DockStyle.Fill };
                using var paneWindow = new Form();
                paneWindow.Controls.Add(pane);
                paneWindow.Show();
                ((Form)typeof(Elsa.Forms.BaseTaskPane.BaseTaskPane).GetField("_overlayForm", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(pane)!).Show();
                var page = PaneOverlay.PageOf(pane);
                UiThread.PumpUntil(() => page.HostObjects.ContainsKey("box"));
                body(server, page);
            }
            finally
            {
                host.Stop();
            }
        });
    }
}
