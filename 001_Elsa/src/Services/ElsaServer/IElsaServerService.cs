/*
 * Declares control of a server process and HTTP calls to it: callers start or stop it, wait until
 * it runs, read its endpoint and process id, and send requests through CallAsync or
 * CallWithHeadersAsync.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;

namespace Elsa.Services.ElsaServer;

public interface IElsaServerService : IDisposable
{
    bool IsRunning { get; }

    /// <summary>
    /// Endpoint and ProcessId are nullable, so callers must handle null before using them.
    /// </summary>
    Uri? Endpoint { get; }

    int? ProcessId { get; }

    Task<bool> WaitUntilRunningAsync(TimeSpan timeout, CancellationToken cancellationToken = default);

    Task StartAsync(CancellationToken cancellationToken = default);

    Task StopAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The response is nullable, so callers handle a null result as well as HTTP status codes; by
    /// default the whole body is read before the task completes.
    /// </summary>
    Task<HttpResponseMessage?> CallAsync(
        string path,
        ByteArrayContent? content,
        HttpMethod? method = null,
        IEnumerable<(string name, string value)>? headers = null,
        HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 任意ヘッダを dictionary で渡す overload。
    /// </summary>
    Task<HttpResponseMessage?> CallWithHeadersAsync(
        string path,
        ByteArrayContent content,
        IReadOnlyDictionary<string, string>? requestHeaders,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes its own timeout in addition to the cancellation token.
    /// </summary>
    Task<string> GetDocSimilarityNonceAsync(
        TimeSpan timeout,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends OOXML text and returns a read-only list of DocumentChunk values.
    /// </summary>
    Task<IReadOnlyList<DocumentChunk>> RequestChunksAsync(
        string ooxml,
        CancellationToken cancellationToken = default);
}
