/*
 * Answers local HTTP calls with a test's handler and records what each request carried. One
 * background loop takes one request at a time: it reads the body, records the request, calls the
 * handler and closes the response. Dispose closes the listener, and that ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Elsa.Tests;

/// <summary>
/// An HttpListener on a free port of 127.0.0.1 that answers every request with the given handler
/// and keeps what each request brought (method, path and query, headers, body).
/// </summary>
internal sealed class LocalHttpServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public LocalHttpServer(Action<HttpListenerContext, string> respond)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        // Requests are served one after another, so the next one waits until the handler returns.
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // When Dispose closes the listener, the pending GetContextAsync throws, and the
                // loop returns instead of failing.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The lock is needed because a test thread may read Requests while this loop adds
                // to it.
                lock (Requests) Requests.Add((context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery, context.Request.Headers.ToString(), body));
                respond(context, body);
                // Closing the response sends it, so the handler only has to write the status and
                // body.
                context.Response.Close();
            }
        });
    }

    public int Port { get; }

    public string BaseUrl => "http://127.0.0.1:" + Port + "/";

    public List<(string Request, string Headers, string Body)> Requests { get; } = new();

    public void Dispose() => _listener.Close();
}
