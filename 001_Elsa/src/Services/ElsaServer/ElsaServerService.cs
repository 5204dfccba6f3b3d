using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.ElsaServer;

/// <summary>
/// The local Elsa server as the clients reach it. Its base address is the appSettings value
/// <see cref="EndpointSettingKey"/> (app.config). The server runs as a process of its own: this
/// service starts none and counts it as running once something listens at that address.
/// </summary>
public sealed class ElsaServerService : IElsaServerService
{
    /// <summary>
    /// The appSettings key of the server's base address, e.g. http://127.0.0.1:50051.
    /// </summary>
    public const string EndpointSettingKey = "ElsaServerUrl";

    /// <summary>
    /// GET; answers {"nonce": "..."}.
    /// </summary>
    private const string DocSimilarityNoncePath = "/api/doc-similarity/nonce";

    /// <summary>
    /// POST ChunkRequestBody; answers ChunkResponseBody.
    /// </summary>
    private const string ChunksPath = "/api/chunks";

    private const string ChunkStatusOk = "ok";

    private static readonly TimeSpan ProbeInterval = TimeSpan.FromMilliseconds(250);

    private readonly HttpClient _httpClient = new();
    private readonly CancellationTokenSource _disposeCancellationTokenSource = new();
    private volatile bool _isRunning;
    private volatile bool _disposed;
    private ILogger? _logger;

    /// <summary>
    /// Reads the base address from the add-in's appSettings; without a valid absolute URL there,
    /// Endpoint stays null and no call is made.
    /// </summary>
    public ElsaServerService() : this(ReadEndpointSetting())
    {
    }

    public ElsaServerService(Uri? endpoint)
    {
        Endpoint = endpoint;
    }

    private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(ElsaServerService));

    public bool IsRunning => _isRunning && !_disposed;

    public Uri? Endpoint { get; }

    /// <summary>
    /// Always null: the add-in does not start the server's process.
    /// </summary>
    public int? ProcessId => null;

    public async Task<bool> WaitUntilRunningAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        if (IsRunning)
        {
            return true;
        }

        if (Endpoint == null || _disposed)
        {
            return false;
        }

        var deadline = DateTime.UtcNow + timeout;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (await ProbeAsync().ConfigureAwait(false))
            {
                _isRunning = true;
                return true;
            }

            var remaining = deadline - DateTime.UtcNow;
            if (remaining <= TimeSpan.Zero)
            {
                Logger.LogWarning("The Elsa server at {Endpoint} did not answer within {Timeout}", Endpoint, timeout);
                return false;
            }

            await Task.Delay(remaining < ProbeInterval ? remaining : ProbeInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Looks once whether the server listens; a server that is not there yet is found later by
    /// WaitUntilRunningAsync.
    /// </summary>
    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        if (Endpoint == null || _disposed)
        {
            Logger.LogWarning("No Elsa server address is set ({Key})", EndpointSettingKey);
            return;
        }

        cancellationToken.ThrowIfCancellationRequested();
        _isRunning = await ProbeAsync().ConfigureAwait(false);
        Logger.LogInformation("Elsa server at {Endpoint}: running={Running}", Endpoint, _isRunning);
    }

    /// <summary>
    /// Stops using the server; the server itself keeps running, as it was not started here.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken = default)
    {
        _isRunning = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Without a method, a call with content is a POST and one without a GET. Null when there is no
    /// endpoint or the service is disposed; a failed connection throws HttpRequestException.
    /// </summary>
    public async Task<HttpResponseMessage?> CallAsync(
        string path,
        ByteArrayContent? content,
        HttpMethod? method = null,
        IEnumerable<(string name, string value)>? headers = null,
        HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
        CancellationToken cancellationToken = default)
    {
        if (_disposed || Endpoint == null)
        {
            return null;
        }

        var request = new HttpRequestMessage(method ?? (content == null ? HttpMethod.Get : HttpMethod.Post), new Uri(Endpoint, path))
        {
            Content = content
        };
        if (headers != null)
        {
            foreach (var (name, value) in headers)
            {
                request.Headers.TryAddWithoutValidation(name, value);
            }
        }

        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposeCancellationTokenSource.Token);
        return await _httpClient.SendAsync(request, completionOption, linked.Token).ConfigureAwait(false);
    }

    /// <summary>
    /// Posts the content with the given headers.
    /// </summary>
    public Task<HttpResponseMessage?> CallWithHeadersAsync(
        string path,
        ByteArrayContent content,
        IReadOnlyDictionary<string, string>? requestHeaders,
        CancellationToken cancellationToken = default)
    {
        return CallAsync(path, content, HttpMethod.Post, requestHeaders?.Select(header => (header.Key, header.Value)), HttpCompletionOption.ResponseContentRead, cancellationToken);
    }

    /// <summary>
    /// Asks the server for the nonce its doc-similarity endpoints accept. Throws TimeoutException
    /// when the server is not there, or has not answered, within the timeout, and
    /// HttpRequestException when it refuses.
    /// </summary>
    public async Task<string> GetDocSimilarityNonceAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        using var timeoutSource = new CancellationTokenSource(timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
        try
        {
            if (!await WaitUntilRunningAsync(timeout, linked.Token).ConfigureAwait(false))
            {
                throw new TimeoutException($"The Elsa server was not running within {timeout}");
            }

            using var response = await CallAsync(DocSimilarityNoncePath, null, HttpMethod.Get, null, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false)
                ?? throw new HttpRequestException("The Elsa server is not available");
            var body = Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"GET {DocSimilarityNoncePath} failed: {(int)response.StatusCode} {body}");
            }

            var nonce = JsonConvert.DeserializeObject<NonceResponseBody>(body)?.Nonce;
            if (string.IsNullOrEmpty(nonce))
            {
                throw new HttpRequestException("The Elsa server sent no nonce");
            }

            return nonce!;
        }
        catch (OperationCanceledException) when (timeoutSource.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            throw new TimeoutException($"The Elsa server sent no nonce within {timeout}");
        }
    }

    /// <summary>
    /// Has the server split the document's OOXML into chunks, in document order. Throws
    /// HttpRequestException when the server is not there or refuses, and InvalidOperationException
    /// when it reports a status other than "ok".
    /// </summary>
    public async Task<IReadOnlyList<DocumentChunk>> RequestChunksAsync(string ooxml, CancellationToken cancellationToken = default)
    {
        var json = JsonConvert.SerializeObject(new ChunkRequestBody { Xml = ooxml });
        using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        using var response = await CallAsync(ChunksPath, content, HttpMethod.Post, null, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false)
            ?? throw new HttpRequestException("The Elsa server is not available");
        var body = Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"POST {ChunksPath} failed: {(int)response.StatusCode} {body}");
        }

        var reply = JsonConvert.DeserializeObject<ChunkResponseBody>(body);
        if (reply == null || reply.Status != ChunkStatusOk)
        {
            throw new InvalidOperationException($"The Elsa server could not chunk the document: {reply?.Message}");
        }

        return reply.Chunks?.Select(chunk => new DocumentChunk(chunk.ParaId)).ToList() ?? new List<DocumentChunk>();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _isRunning = false;
        try
        {
            _disposeCancellationTokenSource.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }

        _disposeCancellationTokenSource.Dispose();
        _httpClient.Dispose();
    }

    /// <summary>
    /// True when a TCP connection to the endpoint's host and port is accepted.
    /// </summary>
    private async Task<bool> ProbeAsync()
    {
        var endpoint = Endpoint;
        if (endpoint == null)
        {
            return false;
        }

        using var client = new TcpClient(endpoint.HostNameType == UriHostNameType.IPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
        try
        {
            await client.ConnectAsync(endpoint.DnsSafeHost, endpoint.Port).ConfigureAwait(false);
            return client.Connected;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    private static Uri? ReadEndpointSetting()
    {
        var value = ConfigurationManager.AppSettings[EndpointSettingKey];
        return Uri.TryCreate(value, UriKind.Absolute, out var endpoint) ? endpoint : null;
    }

    private sealed class NonceResponseBody
    {
        [JsonProperty("nonce")]
        public string? Nonce { get; set; }
    }
}
