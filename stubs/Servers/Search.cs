// Stands in for the search parts of the local Elsa server: the document search (/api/rgo/search,
// client Services/RgoService), the doc-similarity sidecar (/api/doc-similarity/*, clients
// Services/SimilaritySearch/SimilaritySearchClient and ElsaServerService's nonce) and the document
// chunking (/api/chunks, ElsaServerService.RequestChunksAsync). They read the text of local
// documents (.docx paragraphs, text-file lines); similarity is the cosine of character-bigram
// counts, a plain rule in place of the maker's embeddings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Elsa.Servers;

internal sealed class Search
{
    private const string NonceHeader = "X-Doc-Similarity-Nonce";
    private const string EmbeddingMode = "character-bigram";

    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private static readonly XNamespace W14 = "http://schemas.microsoft.com/office/word/2010/wordml";

    private readonly StandInServer _server;
    private readonly string _stateFile;
    private readonly SimilarityState _state;
    private readonly HashSet<string> _nonces = new(StringComparer.Ordinal);

    public Search(StandInServer server)
    {
        _server = server;
        _stateFile = Path.Combine(server.StateFolder, "doc-similarity.json");
        _state = Wire.Load<SimilarityState>(_stateFile);
        _state.Config ??= new JObject
        {
            ["folders"] = new JArray(server.DataFolder),
            ["extensions"] = new JArray(".docx", ".txt"),
        };
    }

    public void Register()
    {
        _server.Map("POST", "/api/rgo/search", RgoSearch);
        _server.Map("POST", "/api/chunks", Chunks);

        _server.Map("GET", "/api/doc-similarity/nonce", Nonce);
        _server.Map("GET", "/api/doc-similarity/config", WithNonce(_ => Reply.Json(_state.Config!)));
        _server.Map("PUT", "/api/doc-similarity/config", WithNonce(SetConfig));
        _server.Map("GET", "/api/doc-similarity/status", WithNonce(Status));
        _server.Map("GET", "/api/doc-similarity/jobs/(?<id>[^/]+)", WithNonce(Job));
        _server.Map("POST", "/api/doc-similarity/index", WithNonce(Index));
        _server.Map("DELETE", "/api/doc-similarity/index", WithNonce(Wipe));
        _server.Map("POST", "/api/doc-similarity/search", WithNonce(SimilaritySearch));
        _server.Map("POST", "/api/doc-similarity/similar-docs", WithNonce(SimilarDocs));
    }

    /// <summary>
    /// The files under the request's paths (a relative path is taken in the data folder; no path
    /// means the data folder; the server's own state is never searched) whose text holds the pattern, literally: for each, its first line
    /// that does, and its modification time in Unix milliseconds. The options filter by extension,
    /// modification time, depth, hidden files, excluded folders and exclude keywords.
    /// </summary>
    private Reply RgoSearch(Call call)
    {
        var json = call.Json;
        var pattern = json.Value<string>("pattern") ?? string.Empty;
        if (pattern.Length == 0)
            return Reply.Json(new JObject { ["status"] = "error", ["message"] = "pattern is required" });

        var options = json["options"] as JObject ?? new JObject();
        var comparison = options.Value<bool?>("caseSensitive") == true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        var maxDepth = options.Value<int?>("maxDepth") ?? int.MaxValue;
        var extensions = (options["extensions"] as JArray)?.Values<string>().Select(e => "." + e!.TrimStart('.').ToLowerInvariant()).ToList();
        var modifiedAfter = options.Value<long?>("modifiedAfter");
        var excludeKeywords = (options["excludeKeywords"] as JArray)?.Values<string>().Where(k => !string.IsNullOrEmpty(k)).ToList() ?? new List<string?>();
        var excludeFolders = (options["excludeFolders"] as JArray)?.Values<string>().Where(f => !string.IsNullOrEmpty(f)).Select(f => Path.GetFullPath(f!).TrimEnd(Path.DirectorySeparatorChar)).ToList() ?? new List<string>();
        excludeFolders.Add(_server.StateFolder);
        var skipHidden = options.Value<bool?>("skipHidden") ?? true;

        var paths = (json["paths"] as JArray)?.Values<string>().Where(p => !string.IsNullOrEmpty(p)).ToList() ?? new List<string?>();
        if (paths.Count == 0)
            paths.Add(_server.DataFolder);

        var results = new JArray();
        var errors = new JArray();
        foreach (var root in paths.Select(p => Path.IsPathRooted(p) ? p! : Path.Combine(_server.DataFolder, p!)))
        {
            if (!Directory.Exists(root))
            {
                errors.Add(new JObject { ["path"] = root, ["message"] = "no such folder" });
                continue;
            }

            foreach (var file in Files(root, maxDepth, skipHidden, excludeFolders, errors))
            {
                if (extensions != null && extensions.Count > 0 && !extensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                    continue;
                var modified = new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeMilliseconds();
                if (modifiedAfter != null && modified < modifiedAfter)
                    continue;
                var lines = DocumentText.Paragraphs(file);
                if (lines == null || excludeKeywords.Any(k => lines.Any(l => l.IndexOf(k!, comparison) >= 0)))
                    continue;
                var first = lines.FirstOrDefault(l => l.IndexOf(pattern, comparison) >= 0);
                if (first == null)
                    continue;
                results.Add(new JObject
                {
                    ["filePath"] = file,
                    ["firstMatch"] = new JObject { ["lines"] = new JArray(first) },
                    ["modifiedAt"] = modified,
                });
            }
        }

        return Reply.Json(new JObject { ["status"] = "success", ["results"] = results, ["errors"] = errors });
    }

    /// <summary>
    /// Splits a document's OOXML (a flat OPC package or a w:document) into chunks: one per
    /// paragraph with text, or one per table when table splitting is disabled; each with the
    /// paragraph's w14:paraId and its text.
    /// </summary>
    private Reply Chunks(Call call)
    {
        var xml = call.Json.Value<string>("xml");
        if (string.IsNullOrWhiteSpace(xml))
            return Reply.Json(new JObject { ["status"] = "error", ["message"] = "xml is required" });

        XDocument document;
        try
        {
            document = XDocument.Parse(xml!);
        }
        catch (System.Xml.XmlException ex)
        {
            return Reply.Json(new JObject { ["status"] = "error", ["message"] = "not XML: " + ex.Message });
        }

        var body = document.Descendants(W + "body").FirstOrDefault();
        if (body == null)
            return Reply.Json(new JObject { ["status"] = "error", ["message"] = "no w:body in the XML" });

        var keepTables = call.Json.Value<bool?>("disable_table_splitting") == true;
        var chunks = new JArray();
        foreach (var block in body.Elements())
        {
            var paragraphs = block.Name == W + "p" ? new[] { block }
                : block.Name == W + "tbl" || block.Name == W + "sdt" ? block.Descendants(W + "p").ToArray()
                : Array.Empty<XElement>();
            if (keepTables && block.Name == W + "tbl")
                paragraphs = paragraphs.Take(1).ToArray();
            foreach (var paragraph in paragraphs)
            {
                var text = keepTables && block.Name == W + "tbl"
                    ? string.Join("\n", block.Descendants(W + "p").Select(DocumentText.ParagraphText))
                    : DocumentText.ParagraphText(paragraph);
                if (text.Trim().Length == 0)
                    continue;
                chunks.Add(new JObject { ["paraId"] = ParaId(paragraph), ["rawText"] = text });
            }
        }

        return Reply.Json(new JObject { ["status"] = "ok", ["chunks"] = chunks });
    }

    /// <summary>
    /// A new nonce, which the doc-similarity endpoints then accept.
    /// </summary>
    private Reply Nonce(Call call)
    {
        var nonce = Wire.NewToken();
        _nonces.Add(nonce);
        return Reply.Json(new JObject { ["nonce"] = nonce });
    }

    private Func<Call, Reply> WithNonce(Func<Call, Reply> handler)
        => call => call.Header(NonceHeader) is { } nonce && _nonces.Contains(nonce)
            ? handler(call)
            : Reply.Error(401, "no valid " + NonceHeader);

    /// <summary>
    /// Takes the configuration as sent; "folders" and "extensions", when there, must be lists of
    /// text.
    /// </summary>
    private Reply SetConfig(Call call)
    {
        var config = call.Json;
        foreach (var list in new[] { "folders", "extensions" })
            if (config[list] != null && (config[list] is not JArray array || array.Any(v => v.Type != JTokenType.String)))
                return Reply.Error(400, list + " must be a list of text");
        _state.Config = config;
        Save();
        return Reply.Json(config);
    }

    private Reply Status(Call call) => Reply.Json(new JObject
    {
        ["documents"] = _state.Documents.Count,
        ["indexedAt"] = _state.IndexedAt is { } at ? Wire.Time(at) : null,
        ["lastJobId"] = _state.Jobs.LastOrDefault()?.Value<string>("jobId"),
        ["embeddingMode"] = EmbeddingMode,
    });

    private Reply Job(Call call)
        => _state.Jobs.FirstOrDefault(j => j.Value<string>("jobId") == call.Arg("id")) is { } job
            ? Reply.Json(job)
            : Reply.Error(404, "no such job");

    /// <summary>
    /// Indexes the configured folders now (the job is complete when this answers). Box tokens that
    /// came with the request and have expired are renewed and sent back in the box_new_* headers.
    /// </summary>
    private Reply Index(Call call)
    {
        var started = DateTime.UtcNow;
        var extensions = (_state.Config!["extensions"] as JArray)?.Values<string>().Select(e => "." + e!.TrimStart('.').ToLowerInvariant()).ToList();
        var errors = new JArray();
        var documents = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var folder in (_state.Config["folders"] as JArray)?.Values<string>() ?? Enumerable.Empty<string?>())
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                errors.Add(new JObject { ["path"] = folder, ["message"] = "no such folder" });
                continue;
            }
            foreach (var file in Files(folder!, int.MaxValue, skipHidden: true, new List<string> { _server.StateFolder }, errors))
            {
                if (extensions != null && extensions.Count > 0 && !extensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                    continue;
                if (DocumentText.Paragraphs(file) is { } text)
                    documents[file] = string.Join("\n", text);
            }
        }

        _state.Documents = documents;
        _state.IndexedAt = DateTime.UtcNow;
        var job = new JObject
        {
            ["jobId"] = Guid.NewGuid().ToString("N"),
            ["state"] = "completed",
            ["documents"] = documents.Count,
            ["errors"] = errors,
            ["startedAt"] = Wire.Time(started),
            ["finishedAt"] = Wire.Time(_state.IndexedAt.Value),
        };
        _state.Jobs.Add(job);
        Save();

        var reply = Reply.Json(new JObject { ["jobId"] = job["jobId"], ["state"] = job["state"] });
        var expired = long.TryParse(call.Header("box_expires_at"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var expiresAt)
                      && expiresAt <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (expired && !string.IsNullOrEmpty(call.Header("box_refresh_token")))
            reply.With("box_new_access_token", Wire.NewToken())
                .With("box_new_refresh_token", call.Header("box_refresh_token")!)
                .With("box_new_expires_in", "3600");
        return reply;
    }

    /// <summary>
    /// DOCUMENTS drops the indexed documents; ALL drops the jobs as well.
    /// </summary>
    private Reply Wipe(Call call)
    {
        var scope = call.Query("scope");
        if (scope != "ALL" && scope != "DOCUMENTS")
            return Reply.Error(400, "scope must be ALL or DOCUMENTS");
        var deleted = _state.Documents.Count;
        _state.Documents = new Dictionary<string, string>(StringComparer.Ordinal);
        _state.IndexedAt = null;
        if (scope == "ALL")
            _state.Jobs.Clear();
        Save();
        return Reply.Json(new JObject { ["deleted"] = deleted });
    }

    /// <summary>
    /// The indexed documents closest to the query, best first, each with its best paragraph.
    /// </summary>
    private Reply SimilaritySearch(Call call)
    {
        var query = call.Json.Value<string>("query") ?? string.Empty;
        var limit = Math.Max(1, call.Json.Value<int?>("limit") ?? 10);
        var queryVector = Bigrams(query);
        var hits = _state.Documents
            .Select(d => (Path: d.Key, Score: Cosine(queryVector, Bigrams(d.Value)), Text: d.Value))
            .Where(h => h.Score > 0)
            .OrderByDescending(h => h.Score)
            .Take(limit)
            .Select(h => new JObject
            {
                ["path"] = h.Path,
                ["name"] = Path.GetFileName(h.Path),
                ["score"] = Math.Round(h.Score, 4),
                ["snippet"] = h.Text.Split('\n').OrderByDescending(p => Cosine(queryVector, Bigrams(p))).First(),
            });
        return Reply.Json(new JObject { ["hits"] = new JArray(hits), ["embeddingMode"] = EmbeddingMode });
    }

    /// <summary>
    /// The indexed documents closest to the given text, best first, without the one at
    /// excludePath.
    /// </summary>
    private Reply SimilarDocs(Call call)
    {
        var text = call.Json.Value<string>("text") ?? string.Empty;
        if (text.Trim().Length == 0)
            return Reply.Error(400, "text is required");
        var limit = Math.Max(1, call.Json.Value<int?>("limit") ?? 10);
        var exclude = call.Json.Value<string>("excludePath");
        var vector = Bigrams(text);
        var results = _state.Documents
            .Where(d => exclude == null || !string.Equals(Path.GetFullPath(d.Key), Path.GetFullPath(exclude), StringComparison.OrdinalIgnoreCase))
            .Select(d => (Path: d.Key, Score: Cosine(vector, Bigrams(d.Value))))
            .Where(r => r.Score > 0)
            .OrderByDescending(r => r.Score)
            .Take(limit)
            .Select(r => new JObject { ["path"] = r.Path, ["name"] = Path.GetFileName(r.Path), ["score"] = Math.Round(r.Score, 4) });
        return Reply.Json(new JObject { ["results"] = new JArray(results), ["embeddingMode"] = EmbeddingMode });
    }

    /// <summary>
    /// The files under root down to maxDepth folder levels, leaving out excluded folders and, when
    /// asked, hidden files and folders (hidden attribute or a name starting with '.').
    /// </summary>
    private static IEnumerable<string> Files(string root, int maxDepth, bool skipHidden, List<string> excludeFolders, JArray errors)
    {
        var pending = new Stack<(string Folder, int Depth)>();
        pending.Push((root, 0));
        while (pending.Count > 0)
        {
            var (folder, depth) = pending.Pop();
            string[] files, folders;
            try
            {
                files = Directory.GetFiles(folder);
                folders = Directory.GetDirectories(folder);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                errors.Add(new JObject { ["path"] = folder, ["message"] = ex.Message });
                continue;
            }

            foreach (var file in files.OrderBy(f => f, StringComparer.Ordinal))
                if (!skipHidden || !IsHidden(file))
                    yield return file;
            if (depth >= maxDepth)
                continue;
            foreach (var sub in folders.OrderByDescending(f => f, StringComparer.Ordinal))
                if ((!skipHidden || !IsHidden(sub)) && !excludeFolders.Contains(Path.GetFullPath(sub).TrimEnd(Path.DirectorySeparatorChar)))
                    pending.Push((sub, depth + 1));
        }
    }

    private static bool IsHidden(string path)
        => Path.GetFileName(path).StartsWith(".", StringComparison.Ordinal) || (File.GetAttributes(path) & FileAttributes.Hidden) != 0;

    private static int? ParaId(XElement paragraph)
        => int.TryParse(paragraph.Attribute(W14 + "paraId")?.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var id) ? id : null;

    private static Dictionary<string, int> Bigrams(string text)
    {
        var letters = Regex.Replace(text.ToLowerInvariant(), "\\s+", string.Empty);
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i + 1 < letters.Length; i++)
        {
            var bigram = letters.Substring(i, 2);
            counts[bigram] = counts.TryGetValue(bigram, out var n) ? n + 1 : 1;
        }
        if (letters.Length == 1)
            counts[letters] = 1;
        return counts;
    }

    private static double Cosine(Dictionary<string, int> a, Dictionary<string, int> b)
    {
        if (a.Count == 0 || b.Count == 0)
            return 0;
        double dot = a.Sum(x => b.TryGetValue(x.Key, out var y) ? (double)x.Value * y : 0);
        return dot / (Math.Sqrt(a.Values.Sum(v => (double)v * v)) * Math.Sqrt(b.Values.Sum(v => (double)v * v)));
    }

    private void Save() => Wire.Save(_stateFile, _state);

    private sealed class SimilarityState
    {
        public JObject? Config { get; set; }

        /// <summary>
        /// The indexed documents: path to text.
        /// </summary>
        public Dictionary<string, string> Documents { get; set; } = new(StringComparer.Ordinal);

        public DateTime? IndexedAt { get; set; }

        public List<JObject> Jobs { get; set; } = new();
    }
}
