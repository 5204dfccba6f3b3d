// Stands in for the storage behind the Box and SharePoint services: a local folder whose files and
// sub-folders are the items, with stable ids, locks, links, check-outs and earlier versions kept in
// a state file beside it. Also reads the text of the documents in it (.docx, .txt) for searches.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Elsa.Servers;

/// <summary>
/// A module of the stand-in whose items are those of a local folder under its data folder (Box,
/// SharePoint): the folder, and what both answer with.
/// </summary>
internal abstract class FolderModule
{
    protected const string Success = "SUCCESS";
    protected const int TokenLifetimeSeconds = 3600;

    protected readonly StandInServer _server;
    protected readonly LocalFolder _folder;

    protected FolderModule(StandInServer server, string name, string rootId)
    {
        _server = server;
        _folder = new LocalFolder(Path.Combine(server.DataFolder, name), server.StateFolder, name, rootId);
    }
}

internal sealed class LocalFolder
{
    private readonly string _stateFile;
    private readonly string _versionsFolder;
    private readonly FolderState _state;

    /// <param name="root">The folder holding the items.</param>
    /// <param name="stateFolder">Where the state file and the earlier versions go.</param>
    /// <param name="name">Names the state file and the versions folder.</param>
    /// <param name="rootId">The id of <paramref name="root"/> itself.</param>
    public LocalFolder(string root, string stateFolder, string name, string rootId)
    {
        Root = Directory.CreateDirectory(root).FullName;
        RootId = rootId;
        _stateFile = Path.Combine(stateFolder, name + ".json");
        _versionsFolder = Path.Combine(stateFolder, name + "-versions");
        _state = Wire.Load<FolderState>(_stateFile);
        _state.Items[rootId] = new ItemRecord { Path = string.Empty };
    }

    public string Root { get; }

    public string RootId { get; }

    /// <summary>
    /// The id of the file or folder at <paramref name="fullPath"/>, given when first asked for.
    /// </summary>
    public string IdOf(string fullPath)
    {
        var relative = Relative(fullPath);
        foreach (var item in _state.Items)
            if (string.Equals(item.Value.Path, relative, StringComparison.Ordinal))
                return item.Key;

        var id = (++_state.LastId).ToString(System.Globalization.CultureInfo.InvariantCulture);
        _state.Items[id] = new ItemRecord { Path = relative };
        Save();
        return id;
    }

    /// <summary>
    /// The full path of an existing item, or null when the id is unknown or its item is gone.
    /// </summary>
    public string? PathOf(string id)
    {
        if (!_state.Items.TryGetValue(id, out var record))
            return null;
        var full = Full(record.Path);
        return File.Exists(full) || Directory.Exists(full) ? full : null;
    }

    public string? FilePathOf(string id) => PathOf(id) is { } path && File.Exists(path) ? path : null;

    public string? FolderPathOf(string id) => PathOf(id) is { } path && Directory.Exists(path) ? path : null;

    public ItemRecord Record(string id) => _state.Items[id];

    /// <summary>
    /// The id of the folder holding the item; null for the root.
    /// </summary>
    public string? ParentIdOf(string fullPath)
        => string.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar), Root, StringComparison.Ordinal)
            ? null
            : IdOf(Path.GetDirectoryName(fullPath)!);

    /// <summary>
    /// Sub-folders first, then files, each by name; names starting with '.' are not items.
    /// </summary>
    public IEnumerable<string> Children(string folder)
        => Directory.GetDirectories(folder).OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
            .Concat(Directory.GetFiles(folder).OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
            .Where(p => !Path.GetFileName(p).StartsWith(".", StringComparison.Ordinal));

    /// <summary>
    /// Every file under <paramref name="folder"/>, at any depth.
    /// </summary>
    public IEnumerable<string> FilesUnder(string folder)
        => Children(folder).SelectMany(p => Directory.Exists(p) ? FilesUnder(p) : new[] { p });

    /// <summary>
    /// Writes a new file, or a new version of an existing one: the content it had is kept as an
    /// earlier version.
    /// </summary>
    public string WriteFile(string fullPath, byte[] content, string? comment = null)
    {
        if (File.Exists(fullPath))
        {
            var id = IdOf(fullPath);
            var record = Record(id);
            var old = File.ReadAllBytes(fullPath);
            var version = new VersionRecord
            {
                Id = (++_state.LastId).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Number = record.Versions.Count + 1,
                Name = Path.GetFileName(fullPath),
                Size = old.Length,
                ModifiedAt = File.GetLastWriteTimeUtc(fullPath),
                Sha1 = Wire.Sha1(old),
                Comment = record.CurrentComment,
            };
            Directory.CreateDirectory(Path.Combine(_versionsFolder, id));
            File.WriteAllBytes(Path.Combine(_versionsFolder, id, version.Id), old);
            record.Versions.Add(version);
            record.CurrentComment = comment;
            File.WriteAllBytes(fullPath, content);
            Save();
            return id;
        }

        File.WriteAllBytes(fullPath, content);
        var newId = IdOf(fullPath);
        Record(newId).CurrentComment = comment;
        Save();
        return newId;
    }

    /// <summary>
    /// The content of an earlier version, or null.
    /// </summary>
    public byte[]? VersionContent(string id, string versionId)
    {
        var file = Path.Combine(_versionsFolder, id, versionId);
        return _state.Items.ContainsKey(id) && Record(id).Versions.Any(v => v.Id == versionId) && File.Exists(file)
            ? File.ReadAllBytes(file)
            : null;
    }

    /// <summary>
    /// Moves or renames an item; the item and everything under it keep their ids.
    /// </summary>
    public void Move(string id, string newFullPath)
    {
        var from = PathOf(id) ?? throw new FileNotFoundException(id);
        if (Directory.Exists(from))
            Directory.Move(from, newFullPath);
        else
            File.Move(from, newFullPath);

        var oldRelative = Record(id).Path;
        var newRelative = Relative(newFullPath);
        foreach (var record in _state.Items.Values)
        {
            if (string.Equals(record.Path, oldRelative, StringComparison.Ordinal))
                record.Path = newRelative;
            else if (record.Path.StartsWith(oldRelative + "/", StringComparison.Ordinal))
                record.Path = newRelative + record.Path.Substring(oldRelative.Length);
        }
        Save();
    }

    /// <summary>
    /// Deletes an item (a folder with everything in it) and forgets its ids and versions.
    /// </summary>
    public void Delete(string id)
    {
        var full = PathOf(id) ?? throw new FileNotFoundException(id);
        if (Directory.Exists(full))
            Directory.Delete(full, recursive: true);
        else
            File.Delete(full);

        var relative = Record(id).Path;
        foreach (var key in _state.Items.Where(i => i.Value.Path == relative || i.Value.Path.StartsWith(relative + "/", StringComparison.Ordinal)).Select(i => i.Key).ToList())
        {
            _state.Items.Remove(key);
            var versions = Path.Combine(_versionsFolder, key);
            if (Directory.Exists(versions))
                Directory.Delete(versions, recursive: true);
        }
        Save();
    }

    public void Save() => Wire.Save(_stateFile, _state);

    /// <summary>
    /// A name for <paramref name="name"/> that is free in <paramref name="folder"/>: "a.docx",
    /// then "a 1.docx", "a 2.docx", ...
    /// </summary>
    public static string FreeName(string folder, string name)
    {
        var candidate = name;
        for (var n = 1; File.Exists(Path.Combine(folder, candidate)) || Directory.Exists(Path.Combine(folder, candidate)); n++)
            candidate = Path.GetFileNameWithoutExtension(name) + " " + n + Path.GetExtension(name);
        return candidate;
    }

    /// <summary>
    /// Refuses names that would leave the folder or are not plain item names.
    /// </summary>
    public static bool IsPlainName(string? name)
        => !string.IsNullOrWhiteSpace(name) && name!.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && name != "." && name != ".." && !name.StartsWith(".", StringComparison.Ordinal);

    private string Relative(string fullPath)
    {
        var full = Path.GetFullPath(fullPath).TrimEnd(Path.DirectorySeparatorChar);
        return full.Length <= Root.Length ? string.Empty : full.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
    }

    private string Full(string relative)
        => relative.Length == 0 ? Root : Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar));

    private sealed class FolderState
    {
        public long LastId { get; set; } = 1000;

        public Dictionary<string, ItemRecord> Items { get; set; } = new(StringComparer.Ordinal);
    }
}

internal sealed class ItemRecord
{
    /// <summary>
    /// Relative to the folder's root, '/'-separated; empty for the root.
    /// </summary>
    public string Path { get; set; } = string.Empty;

    public List<VersionRecord> Versions { get; set; } = new();

    public string? CurrentComment { get; set; }

    public LockRecord? Lock { get; set; }

    public List<LinkRecord> Links { get; set; } = new();

    public string? CheckedOutBy { get; set; }
}

internal sealed class VersionRecord
{
    public string Id { get; set; } = string.Empty;

    public int Number { get; set; }

    public string Name { get; set; } = string.Empty;

    public long Size { get; set; }

    public DateTime ModifiedAt { get; set; }

    public string Sha1 { get; set; } = string.Empty;

    public string? Comment { get; set; }
}

internal sealed class LockRecord
{
    public DateTime CreatedAt { get; set; }

    public DateTime? ExpiresAt { get; set; }

    public bool IsDownloadPrevented { get; set; }
}

internal sealed class LinkRecord
{
    public string Id { get; set; } = string.Empty;

    public string Access { get; set; } = string.Empty;

    public bool? CanDownload { get; set; }

    public string? Password { get; set; }

    public string? ExpiresAt { get; set; }
}

/// <summary>
/// The text of a document: the paragraphs of a .docx (word/document.xml) or the lines of a text
/// file; null for other files.
/// </summary>
internal static class DocumentText
{
    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    public static IReadOnlyList<string>? Paragraphs(string file)
    {
        try
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".docx":
                case ".docm":
                    using (var zip = ZipFile.OpenRead(file))
                    {
                        var part = zip.GetEntry("word/document.xml");
                        if (part == null) return null;
                        using var stream = part.Open();
                        return Paragraphs(XDocument.Load(stream));
                    }
                case ".txt":
                case ".csv":
                case ".log":
                case ".json":
                case ".md":
                    return File.ReadAllText(file, Encoding.UTF8).Replace("\r\n", "\n").Split('\n');
                default:
                    return null;
            }
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or System.Xml.XmlException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// The text of each w:p of a WordprocessingML document, in order.
    /// </summary>
    public static IReadOnlyList<string> Paragraphs(XDocument document)
        => document.Descendants(W + "p").Select(ParagraphText).ToList();

    public static string ParagraphText(XElement paragraph)
    {
        var text = new StringBuilder();
        foreach (var element in paragraph.Descendants())
        {
            if (element.Name == W + "t") text.Append(element.Value);
            else if (element.Name == W + "tab") text.Append('\t');
            else if (element.Name == W + "br" || element.Name == W + "cr") text.Append('\n');
        }
        return text.ToString();
    }
}
