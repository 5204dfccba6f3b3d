using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using Elsa.Servers;
using Elsa.Services.ElsaServer;
using Newtonsoft.Json.Linq;

namespace Elsa.Tests.Integrations;

/// <summary>
/// The server stand-in (stubs/Servers) started in this process on a free port of 127.0.0.1 over a
/// temporary data folder, and handed to the clients as the local Elsa server is: requests go to its
/// base address. Its data folder holds what the stand-in serves (box/, sharepoint/&lt;site&gt;/,
/// updates/&lt;installer&gt;/); the update and sign-in endpoints are under <see cref="Endpoint"/> too.
/// </summary>
internal sealed class LocalServer : IElsaServerService
{
    private readonly StandInServer _server;
    private readonly HttpClient _client = new();

    public LocalServer()
    {
        DataFolder = Path.Combine(TemporaryHome.Root, "server-" + Guid.NewGuid().ToString("N"));
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _server = StandInServer.Start(port, DataFolder);
        Endpoint = _server.BaseAddress;
    }

    public string DataFolder { get; }

    public Uri Endpoint { get; }

    /// <summary>
    /// The lifecycle members report a server that is already up, with no process of its own. Start
    /// and stop do nothing, because the constructor starts the server and Dispose stops it.
    /// </summary>
    public bool IsRunning => true;

    public int? ProcessId => null;

    public Task<bool> WaitUntilRunningAsync(TimeSpan timeout, CancellationToken cancellationToken = default) => Task.FromResult(true);

    public Task StartAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

    /// <summary>
    /// Without a method, a call with content is a POST and one without a GET.
    /// </summary>
    public async Task<HttpResponseMessage?> CallAsync(string path, ByteArrayContent? content, HttpMethod? method = null, IEnumerable<(string name, string value)>? headers = null, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = default)
    {
        // A path that begins with "/", such as "/api/chunks", replaces any path in Endpoint and
        // keeps only its scheme, host and port.
        var request = new HttpRequestMessage(method ?? (content == null ? HttpMethod.Get : HttpMethod.Post), new Uri(Endpoint, path)) { Content = content };
        // Null headers add nothing, and TryAddWithoutValidation returns false rather than throwing
        // for a header it won't take.
        foreach (var (name, value) in headers ?? [])
            request.Headers.TryAddWithoutValidation(name, value);
        return await _client.SendAsync(request, completionOption, cancellationToken);
    }

    /// <summary>
    /// Always a POST, even with empty content; the dictionary's pairs become the name and value
    /// tuples CallAsync takes.
    /// </summary>
    public Task<HttpResponseMessage?> CallWithHeadersAsync(string path, ByteArrayContent content, IReadOnlyDictionary<string, string>? requestHeaders, CancellationToken cancellationToken = default)
        => CallAsync(path, content, HttpMethod.Post, requestHeaders?.Select(h => (h.Key, h.Value)), HttpCompletionOption.ResponseContentRead, cancellationToken);

    public async Task<string> GetDocSimilarityNonceAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        using var response = await CallAsync("/api/doc-similarity/nonce", null, cancellationToken: cancellationToken);
        // The body is expected to be a JSON object with a string "nonce".
        return JObject.Parse(await response!.Content.ReadAsStringAsync()).Value<string>("nonce")!;
    }

    public async Task<IReadOnlyList<DocumentChunk>> RequestChunksAsync(string ooxml, CancellationToken cancellationToken = default)
    {
        // The OOXML is sent as the JSON body {"xml": ooxml}.
        using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(new JObject { ["xml"] = ooxml }.ToString()));
        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        using var response = await CallAsync("/api/chunks", content, cancellationToken: cancellationToken);
        // A reply without a "chunks" array gives an empty list; a chunk without "paraId" gives a
        // chunk with a null id.
        var chunks = JObject.Parse(await response!.Content.ReadAsStringAsync())["chunks"] as JArray ?? [];
        return chunks.Select(chunk => new DocumentChunk(chunk.Value<int?>("paraId"))).ToList();
    }

    public void Dispose()
    {
        // The server is stopped before its data folder is removed; an IOException from the delete
        // is ignored, so files left behind don't fail the test.
        _server.Stop();
        _client.Dispose();
        try { Directory.Delete(DataFolder, recursive: true); }
        catch (IOException) { }
    }
}
