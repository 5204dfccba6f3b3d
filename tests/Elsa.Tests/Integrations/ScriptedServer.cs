using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Elsa.Tests.Integrations;

/// <summary>
/// A small HttpListener on 127.0.0.1 at a free port, answering as the test scripts it: each
/// request is recorded and answered by the test's function.
/// </summary>
internal sealed class ScriptedServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<Request, Reply> _answer;

    public ScriptedServer(Func<Request, Reply> answer)
    {
        _answer = answer;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = new Uri($"http://127.0.0.1:{port}/");
        _listener.Prefixes.Add(BaseAddress.ToString());
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public Uri BaseAddress { get; }

    public List<Request> Requests { get; } = new();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }

            using var body = new MemoryStream();
            await context.Request.InputStream.CopyToAsync(body);
            var request = new Request(context.Request.Url!.PathAndQuery, body.ToArray());
            lock (Requests) Requests.Add(request);

            var reply = _answer(request);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();

    internal sealed record Request(string PathAndQuery, byte[] Body)
    {
        public string Text => Encoding.UTF8.GetString(Body);
    }

    internal sealed record Reply(int Status, byte[] Body, string ContentType)
    {
        public static Reply Json(string json, int status = 200)
            => new(status, Encoding.UTF8.GetBytes(json), "application/json; charset=utf-8");
    }
}
