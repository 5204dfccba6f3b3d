using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Services.BoxIntegrationService;
using Elsa.Services.ElsaServer;
using Elsa.Tests.Integrations;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elsa.Tests.Box;

/// <summary>
/// BoxIntegrationHttpService against a small HttpListener on 127.0.0.1 that answers as the Elsa
/// server's Box module would. Failures are logged, hence the collection.
/// </summary>
[Collection("User data folders")]
public class BoxIntegrationHttpServiceTests
{
    [Fact]
    public async Task UploadFile_SendsTheDocumentToTheFolder_AndReturnsTheNewFileId()
    {
        var document = new byte[] { 0x50, 0x4B, 0x03, 0x04, 0xFF };
        using var server = new BoxServer(request => (200, "{\"status\":\"SUCCESS\",\"file_id\":\"901\",\"file_name\":\"Report.docx\"}"));
        using var service = new BoxIntegrationHttpService(server);

        var result = await service.UploadFileAsync("token-1", "77", "Report.docx", document);

        Assert.Equal("901", result?.FileId);
        Assert.Equal("SUCCESS", result?.Status);
        Assert.Equal("POST /api/box/files/content", server.LastRequest);
        Assert.Equal("token-1", server.LastAccessToken);
        var body = JObject.Parse(server.LastBody);
        Assert.Equal("77", (string?)body["folder_id"]);
        Assert.Equal("Report.docx", (string?)body["file_name"]);
        Assert.Equal(document, Convert.FromBase64String((string)body["content"]!));
    }

    [Fact]
    public async Task UploadedDocument_LandsInTheBoxFolder_AndIsListedThere()
    {
        var document = Encoding.UTF8.GetBytes("民法第709条");
        using var server = new LocalServer();
        using var service = new BoxIntegrationHttpService(server);

        var upload = await service.UploadFileAsync("token-1", "0", "Report.docx", document);
        var items = await service.GetFolderItemsAsync("token-1", "0");

        var listed = Assert.Single(items);
        Assert.Equal(("file", upload!.FileId, "Report.docx"), (listed.Type, listed.Id, listed.Name));
        Assert.Equal(document, File.ReadAllBytes(Path.Combine(server.DataFolder, "box", "Report.docx")));
    }

    [Fact]
    public async Task FolderListing_OnAServerErrorStatus_ReturnsNoItems()
    {
        using var server = new BoxServer(request => (500, "{\"status\":\"ERROR\",\"message\":\"Box is down\"}"));
        using var service = new BoxIntegrationHttpService(server);

        var items = await service.GetFolderItemsAsync("token-1", "77");

        Assert.Empty(items!);
        Assert.Equal("GET /api/box/folders/77/items", server.LastRequest);
    }

    [Fact]
    public async Task AccessToken_IsFetchedWithTheStoredRefreshToken_AndStoredWithoutLosingIt()
    {
        var keyPath = "Software\\Welrero\\Elsa\\BoxTest-" + Guid.NewGuid().ToString("N");
        var tokens = new BoxTokenStorage(keyPath);
        tokens.SaveTokens("old-access", "refresh-1", null);
        string? sentRefreshToken = null;
        using var server = new BoxServer(request =>
        {
            sentRefreshToken = request.Headers["X-Box-Refresh-Token"];
            return (200, "{\"status\":\"success\",\"access_token\":\"access-2\",\"expires_in_seconds\":3600}");
        });
        using var service = new BoxIntegrationHttpService(server, tokens, new BoxCredentialsStorage(keyPath));

        var result = await service.GetAccessTokenAsync();

        Assert.Equal("access-2", result?.AccessToken);
        Assert.Equal("GET /api/box/token", server.LastRequest);
        Assert.Equal("refresh-1", sentRefreshToken);
        Assert.Equal("access-2", tokens.GetAccessToken());
        Assert.Equal("refresh-1", tokens.GetRefreshToken());
        Assert.InRange(tokens.GetExpiresAt()!.Value, DateTimeOffset.UtcNow.AddMinutes(59), DateTimeOffset.UtcNow.AddMinutes(61));
    }

    /// <summary>
    /// The local server as IElsaServerService hands it to the clients: requests go to its base
    /// address, with the headers the client gives.
    /// </summary>
    private sealed class BoxServer : IElsaServerService
    {
        private readonly HttpListener _listener = new();
        private readonly HttpClient _client = new();
        private readonly Func<HttpListenerRequest, (int Status, string Body)> _answer;

        public BoxServer(Func<HttpListenerRequest, (int Status, string Body)> answer)
        {
            _answer = answer;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Endpoint = new Uri($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(Endpoint.ToString());
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public string LastRequest { get; private set; } = string.Empty;
        public string LastBody { get; private set; } = string.Empty;
        public string? LastAccessToken { get; private set; }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    LastBody = await reader.ReadToEndAsync();
                LastRequest = context.Request.HttpMethod + " " + context.Request.Url!.AbsolutePath;
                LastAccessToken = context.Request.Headers["X-Box-Access-Token"];
                var (status, body) = _answer(context.Request);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public bool IsRunning => true;
        public Uri? Endpoint { get; }
        public int? ProcessId => null;

        public Task<bool> WaitUntilRunningAsync(TimeSpan timeout, CancellationToken cancellationToken = default) => Task.FromResult(true);
        public Task StartAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

        public async Task<HttpResponseMessage?> CallAsync(string path, ByteArrayContent? content, HttpMethod? method = null, IEnumerable<(string name, string value)>? headers = null, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(method ?? HttpMethod.Post, new Uri(Endpoint!, path)) { Content = content };
            foreach (var (name, value) in headers ?? [])
                request.Headers.Add(name, value);
            return await _client.SendAsync(request, completionOption, cancellationToken);
        }

        public Task<HttpResponseMessage?> CallWithHeadersAsync(string path, ByteArrayContent content, IReadOnlyDictionary<string, string>? requestHeaders, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<string> GetDocSimilarityNonceAsync(TimeSpan timeout, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<IReadOnlyList<DocumentChunk>> RequestChunksAsync(string ooxml, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public void Dispose()
        {
            _listener.Close();
            _client.Dispose();
        }
    }
}
