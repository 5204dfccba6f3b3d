// Stands in for the servers the add-in talks to, which are not part of this project: the local
// Elsa server (Box and SharePoint over local folders, document and similarity search, Hlink parse,
// numbering match, lint), the update server, the sign-in service and analytics. One HttpListener on 127.0.0.1
// serves them all over a data folder; each area's file says what it stands in for. This file holds
// the start, the routing and the request/reply plumbing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Servers;

/// <summary>
/// The stand-in server: <c>Elsa.Servers &lt;port&gt; &lt;data folder&gt;</c> from the command line, or
/// <see cref="Start"/> in-process.
/// </summary>
public sealed class StandInServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly List<Route> _routes = new();
    private readonly object _gate = new();
    private readonly Task _loop;

    private StandInServer(int port, string dataFolder)
    {
        Port = port;
        DataFolder = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(DataFolder);
        BaseAddress = new Uri("http://127.0.0.1:" + port + "/");

        new Box(this).Register();
        new SharePoint(this).Register();
        new Search(this).Register();
        new TextRules().Register(this);
        new Updates(this).Register();
        new SignIn(this).Register();
        new Analytics(this).Register();

        _listener.Prefixes.Add(BaseAddress.ToString());
        _listener.Start();
        _loop = Task.Run(AcceptAsync);
    }

    public int Port { get; }

    public string DataFolder { get; }

    public Uri BaseAddress { get; }

    /// <summary>
    /// Where the areas keep what is not a user file: ids, locks, links, versions, tokens.
    /// </summary>
    internal string StateFolder => Directory.CreateDirectory(Path.Combine(DataFolder, ".state")).FullName;

    /// <summary>
    /// Starts listening on http://127.0.0.1:<paramref name="port"/>/ over <paramref name="dataFolder"/>
    /// (created when missing).
    /// </summary>
    public static StandInServer Start(int port, string dataFolder) => new(port, dataFolder);

    public void Stop()
    {
        if (_listener.IsListening)
            _listener.Close();
    }

    public void Dispose() => Stop();

    public static int Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("usage: Elsa.Servers <port> <data folder>");
            return 2;
        }

        using var server = Start(port, args[1]);
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        Console.WriteLine("listening on " + server.BaseAddress + " over " + server.DataFolder);
        stop.Wait();
        return 0;
    }

    /// <summary>
    /// Adds a route: <paramref name="pattern"/> is a regular expression matched against the whole
    /// unescaped-for-routing path (without the query).
    /// </summary>
    internal void Map(string method, string pattern, Func<Call, Reply> handler)
        => _routes.Add(new Route(method, new Regex("^" + pattern + "$", RegexOptions.CultureInvariant), handler));

    private async Task AcceptAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        Reply reply;
        try
        {
            var request = context.Request;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            var path = request.Url!.AbsolutePath;
            Route? route = null;
            Match? match = null;
            var pathKnown = false;
            foreach (var candidate in _routes)
            {
                var m = candidate.Pattern.Match(path);
                if (!m.Success) continue;
                pathKnown = true;
                if (!string.Equals(candidate.Method, request.HttpMethod, StringComparison.OrdinalIgnoreCase)) continue;
                route = candidate;
                match = m;
                break;
            }

            if (route == null)
                reply = pathKnown ? Reply.Error(405, "method not allowed") : Reply.Error(404, "no such endpoint: " + path);
            else
                lock (_gate)
                    reply = route.Handler(new Call(this, request, match!, body));
        }
        catch (JsonException ex)
        {
            reply = Reply.Error(400, "malformed JSON: " + ex.Message);
        }
        catch (Exception ex)
        {
            reply = Reply.Error(500, ex.GetType().Name + ": " + ex.Message);
        }

        try
        {
            var response = context.Response;
            response.StatusCode = reply.Status;
            foreach (var header in reply.Headers)
                response.Headers[header.Key] = header.Value;
            if (reply.Location != null)
                response.RedirectLocation = reply.Location;
            response.ContentType = reply.ContentType;
            response.ContentLength64 = reply.Body.Length;
            response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            response.Close();
        }
        catch (Exception)
        {
            // The client went away; nothing to tell it.
        }
    }

    private sealed class Route
    {
        public Route(string method, Regex pattern, Func<Call, Reply> handler)
        {
            Method = method;
            Pattern = pattern;
            Handler = handler;
        }

        public string Method { get; }

        public Regex Pattern { get; }

        public Func<Call, Reply> Handler { get; }
    }
}

/// <summary>
/// One request as a handler sees it: the route's captures, the query, the headers and the body.
/// </summary>
internal sealed class Call
{
    private readonly HttpListenerRequest _request;
    private readonly Match _route;
    private JObject? _json;

    public Call(StandInServer server, HttpListenerRequest request, Match route, byte[] body)
    {
        Server = server;
        _request = request;
        _route = route;
        Body = body;
    }

    public StandInServer Server { get; }

    public byte[] Body { get; }

    public string Text => Encoding.UTF8.GetString(Body);

    /// <summary>
    /// The URL the request came to, down to the path prefix the route captured as "base".
    /// </summary>
    public string BaseUrl => "http://" + _request.Url!.Authority + _route.Groups["base"].Value;

    /// <summary>
    /// A route capture, unescaped.
    /// </summary>
    public string Arg(string name) => Uri.UnescapeDataString(_route.Groups[name].Value);

    public string? Query(string name) => _request.QueryString[name];

    public string? Header(string name) => _request.Headers[name];

    /// <summary>
    /// The body as a JSON object; an empty body is an empty object.
    /// </summary>
    public JObject Json => _json ??= Body.Length == 0 ? new JObject() : JObject.Parse(Text);

    /// <summary>
    /// The body as application/x-www-form-urlencoded fields.
    /// </summary>
    public Dictionary<string, string> Form()
    {
        var fields = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pair in Text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var at = pair.IndexOf('=');
            var key = at < 0 ? pair : pair.Substring(0, at);
            var value = at < 0 ? string.Empty : pair.Substring(at + 1);
            fields[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
        }
        return fields;
    }

    /// <summary>
    /// The bearer token of the Authorization header, or null.
    /// </summary>
    public string? Bearer
    {
        get
        {
            var value = Header("Authorization");
            return value != null && value.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && value.Length > 7
                ? value.Substring(7).Trim()
                : null;
        }
    }
}

/// <summary>
/// What a handler answers.
/// </summary>
internal sealed class Reply
{
    private Reply(int status, byte[] body, string contentType)
    {
        Status = status;
        Body = body;
        ContentType = contentType;
    }

    public int Status { get; }

    public byte[] Body { get; }

    public string ContentType { get; }

    public string? Location { get; private set; }

    public Dictionary<string, string> Headers { get; } = new();

    public static Reply Json(JToken json, int status = 200)
        => new(status, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json; charset=utf-8");

    public static Reply Bytes(byte[] content, string contentType = "application/octet-stream") => new(200, content, contentType);

    public static Reply Empty(int status) => new(status, Array.Empty<byte>(), "text/plain");

    public static Reply Redirect(string location) => new(302, Array.Empty<byte>(), "text/plain") { Location = location };

    /// <summary>
    /// A failure status with {"status": "ERROR", "message": ...}, the envelope the Elsa server's
    /// modules use.
    /// </summary>
    public static Reply Error(int status, string message)
        => Json(new JObject { ["status"] = "ERROR", ["message"] = message }, status);

    public Reply With(string header, string value)
    {
        Headers[header] = value;
        return this;
    }
}

/// <summary>
/// Small shared rules: wire times, hashes, JSON state files.
/// </summary>
internal static class Wire
{
    /// <summary>
    /// UTC with whole seconds, e.g. 2024-05-01T09:30:00Z.
    /// </summary>
    public static string Time(DateTime utc) => utc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);

    public static string Sha1(byte[] content)
    {
        using var sha1 = System.Security.Cryptography.SHA1.Create();
        return string.Concat(sha1.ComputeHash(content).Select(b => b.ToString("x2")));
    }

    public static string NewToken() => Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");

    public static T Load<T>(string file) where T : new()
        => File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file, Encoding.UTF8)) ?? new T() : new T();

    public static void Save(string file, object state)
        => File.WriteAllText(file, JsonConvert.SerializeObject(state, Formatting.Indented), new UTF8Encoding(false));

    /// <summary>
    /// The user the local services act for: the account running the server.
    /// </summary>
    public static string UserName => string.IsNullOrEmpty(Environment.UserName) ? "user" : Environment.UserName;

    public static string UserMail => UserName + "@localhost";
}
