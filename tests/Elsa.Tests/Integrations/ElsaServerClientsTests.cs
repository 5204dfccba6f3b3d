using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Forms.Notebook;
using Elsa.Lib;
using Elsa.Plugins.Hlink;
using Elsa.Services;
using Elsa.Services.ElsaServer;
using Elsa.Services.Hlink;
using Elsa.Services.SimilaritySearch;
using Elsa.Tests.WebView;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elsa.Tests.Integrations;

/// <summary>
/// The clients of the local Elsa server, each through ElsaServerService (not yet marked running,
/// so each first waits for the server) to the server stand-in (LocalServer), or to a
/// LocalHttpServer answering with an error status for the error path. Failures are logged, hence the collection.
/// SharePointIntegrationHttpService has no test here: its token storage derives its key from
/// WindowsIdentity.User, which Mono does not implement.
/// </summary>
[Collection("User data folders")]
public class ElsaServerClientsTests
{
    [Fact]
    public async Task Hlink_ParsesTheText_IntoTheStatuteLinkItHolds()
    {
        using var server = new LocalServer();
        using var elsaServer = new ElsaServerService(server.Endpoint);
        using var service = new HlinkHttpService(elsaServer);

        // "本件は" is 3 characters, so the statute reference "民法第九十条" starts at offset 3 and is 6
        // characters long.
        var response = await service.Parse("本件は民法第九十条による。\n");

        var link = response!.Results.Single().Paragraphs.Single().Text!.Links.Single();
        Assert.Equal(LinkType.Stkd, link.LinkType);
        Assert.Equal(("民法", 3UL, 6UL), (link.HouName, link.Offset, link.Length));
    }

    [Fact]
    public async Task DocumentSearch_FindsTheDocumentThatHoldsTheKeyword()
    {
        using var server = new LocalServer();
        var docs = Directory.CreateDirectory(Path.Combine(server.DataFolder, "docs")).FullName;
        File.WriteAllText(Path.Combine(docs, "lease.txt"), "賃貸借契約書\n本契約は次のとおり定める。\n");
        File.WriteAllText(Path.Combine(docs, "memo.txt"), "打合せメモ\n");
        using var elsaServer = new ElsaServerService(server.Endpoint);
        var service = new RgoService(elsaServer);
        var args = new RgoSearchArgs("本契約", new[] { docs }, new RgoSearchOptions(false, 10, new[] { ".txt" }));

        var result = await service.SearchDocumentsCancellableAsync(args);

        var hit = result!.Results!.Single();
        Assert.Equal(Path.Combine(docs, "lease.txt"), hit.FilePath);
        // Only the first matching line is expected, not the file's title line.
        Assert.Equal("本契約は次のとおり定める。", hit.FirstMatch!.Lines.Single());
    }

    [Fact]
    public async Task DocumentSearch_OnAServerErrorStatus_GivesNoResult()
    {
        using var server = new LocalHttpServer((context, _) =>
        {
            context.Response.StatusCode = 500;
            context.Response.ContentType = "application/json";
            var body = System.Text.Encoding.UTF8.GetBytes("{\"status\":\"error\",\"message\":\"index unavailable\"}");
            context.Response.OutputStream.Write(body, 0, body.Length);
        });
        using var elsaServer = new ElsaServerService(new System.Uri(server.BaseUrl));
        var service = new RgoService(elsaServer);

        var result = await service.SearchDocumentsCancellableAsync(new RgoSearchArgs("契約", new[] { "/docs" }, new RgoSearchOptions(false, 10, new[] { ".docx" })));

        // A 500 status yields null rather than an exception.
        Assert.Null(result);
        // A single request means the error is not retried.
        Assert.Single(server.Requests);
    }

    [Fact]
    public async Task SimilaritySearch_IndexesTheFolder_AndFindsTheClosestDocument()
    {
        using var server = new LocalServer();
        File.WriteAllText(Path.Combine(server.DataFolder, "lease.txt"), "賃貸借契約書\n賃料は毎月末日までに支払う。\n");
        File.WriteAllText(Path.Combine(server.DataFolder, "sale.txt"), "売買契約書\n代金は引渡しの日に支払う。\n");
        using var elsaServer = new ElsaServerService(server.Endpoint);
        // Similarity requests need the nonce the server issues. The call waits up to 10 seconds
        // for the server first.
        var nonce = await elsaServer.GetDocSimilarityNonceAsync(System.TimeSpan.FromSeconds(10));
        using var http = new HttpClient { BaseAddress = elsaServer.Endpoint };
        var client = new SimilaritySearchClient(http, nonce, (_, _, _) => { });

        var job = JObject.Parse(await client.RunIndexNowAsync(null, CancellationToken.None));
        // Asks for the single best hit. The query shares 賃料 and 支払 only with lease.txt.
        var found = JObject.Parse(await client.SearchAsync("賃料の支払", 1, CancellationToken.None));

        Assert.Equal("completed", (string?)job["state"]);
        Assert.Equal(Path.Combine(server.DataFolder, "lease.txt"), (string?)found["hits"]!.Single()["path"]);
    }

    [Fact]
    public void NotebookPage_IsGivenTheServerAddressAndANonceTheServerTakes()
    {
        using var server = new LocalServer();
        using var elsaServer = new ElsaServerService(server.Endpoint);
        JObject? initialData = null;
        UiThread.Run(() =>
        {
            // As NotebookTaskPane makes its form.
            using var form = new NotebookForm(elsaServer, new ExceptionCatcher());
            var webView = form.Controls.OfType<WebView2>().Single();
            UiThread.PumpUntil(() => webView.CoreWebView2?.DocumentCreatedScripts.Count > 0);
            var script = webView.CoreWebView2!.DocumentCreatedScripts.Single();
            // The form passes its data as one script, "window.initialData = {…};". The prefix and
            // the trailing semicolon are removed to leave the JSON.
            initialData = JObject.Parse(script.Substring("window.initialData = ".Length).TrimEnd(';'));
        });

        // The page gets only the scheme, host and port, without any path.
        Assert.Equal(server.Endpoint.GetLeftPart(System.UriPartial.Authority), (string?)initialData!["first_api_base_url"]);
        using var http = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri(server.Endpoint, "/api/doc-similarity/status"));
        // The nonce handed to the page must be one the server accepts on its status endpoint.
        request.Headers.Add("X-Doc-Similarity-Nonce", (string?)initialData["auth_nonce_token"]);
        Assert.True(http.SendAsync(request).Result.IsSuccessStatusCode);
    }
}
