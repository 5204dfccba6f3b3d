// Stands in for the Box module of the local Elsa server (paths Elsa.Constants.Endpoints.Box*),
// which the add-in's BoxIntegrationHttpService calls: Box itself is a local folder, <data>/box, and
// every answer has the shapes of BoxIntegrationHttpService.Dto.cs and .2.cs.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Elsa.Servers;

internal sealed class Box : FolderModule
{
    private const string AccessTokenHeader = "X-Box-Access-Token";

    /// <summary>
    /// Sign-in codes already exchanged: Box takes each code once.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<string> _usedCodes = new(StringComparer.Ordinal);

    public Box(StandInServer server) : base(server, "box", "0")
    {
    }

    public void Register()
    {
        _server.Map("GET", "/api/box/token", Token);
        // Signed accepts any non-empty token. Box itself answers 401 to a token that is unknown or
        // expired.
        _server.Map("GET", "/api/box/users/me", Signed(CurrentUser));
        _server.Map("POST", "/api/box/search", Signed(SearchItems));

        _server.Map("POST", "/api/box/folders", Signed(CreateFolder));
        _server.Map("GET", "/api/box/folders/(?<id>[^/]+)/items", Signed(FolderItems));
        _server.Map("PUT", "/api/box/folders/(?<id>[^/]+)", Signed(UpdateFolder));
        _server.Map("DELETE", "/api/box/folders/(?<id>[^/]+)", Signed(DeleteFolder));

        _server.Map("POST", "/api/box/files/content/preflight", Signed(PreflightNewFile));
        _server.Map("POST", "/api/box/files/content", Signed(UploadNewFile));
        _server.Map("GET", "/api/box/files/(?<id>[^/]+)/content", Signed(Download));
        _server.Map("POST", "/api/box/files/(?<id>[^/]+)/content/preflight", Signed(PreflightNewVersion));
        _server.Map("POST", "/api/box/files/(?<id>[^/]+)/content", Signed(UploadNewVersion));
        _server.Map("GET", "/api/box/files/(?<id>[^/]+)/versions", Signed(Versions));
        _server.Map("GET", "/api/box/files/(?<id>[^/]+)/versions/(?<version>[^/]+)/content", Signed(DownloadVersion));
        _server.Map("PUT", "/api/box/files/(?<id>[^/]+)/lock", Signed(Lock));
        _server.Map("DELETE", "/api/box/files/(?<id>[^/]+)/lock", Signed(Unlock));
        _server.Map("PUT", "/api/box/files/(?<id>[^/]+)/shared_link", Signed(SetSharedLink));
        _server.Map("DELETE", "/api/box/files/(?<id>[^/]+)/shared_link", Signed(RemoveSharedLink));
        _server.Map("GET", "/api/box/files/(?<id>[^/]+)", Signed(FileInfo));
        _server.Map("PUT", "/api/box/files/(?<id>[^/]+)", Signed(UpdateFile));
        _server.Map("DELETE", "/api/box/files/(?<id>[^/]+)", Signed(DeleteFile));

        // Where the shared links point: the file, unless the link forbids downloads.
        _server.Map("GET", "/box/s/(?<link>[^/]+)", OpenSharedLink);

        // What the Box pane asks of the server besides Box: text correction and session start.
        new BoxPaneServices().Register(_server);
    }

    /// <summary>
    /// Every Box call but the token request carries the access token.
    /// </summary>
    private static Func<Call, Reply> Signed(Func<Call, Reply> handler)
        => call => string.IsNullOrEmpty(call.Header(AccessTokenHeader)) ? Reply.Error(401, "no Box access token") : handler(call);

    /// <summary>
    /// A new access token for the refresh token (which stays the same) or, without one, for the
    /// app's client id and secret (with a new refresh token), with the code of a sign-in redirect
    /// (X-Box-Code) when one is given, which is refused when it was exchanged before.
    /// </summary>
    private Reply Token(Call call)
    {
        // A refresh token comes back unchanged and stays usable. Box itself issues a new refresh
        // token on each refresh and accepts each one only once.
        var refreshToken = call.Header("X-Box-Refresh-Token");
        if (string.IsNullOrEmpty(refreshToken))
        {
            if (string.IsNullOrEmpty(call.Header("X-Box-Client-Id")) || string.IsNullOrEmpty(call.Header("X-Box-Client-Secret")))
                return Reply.Error(401, "neither a refresh token nor client credentials");
            if (call.Header("X-Box-Code") is { Length: > 0 } code && !_usedCodes.Add(code))
                return Reply.Error(400, "invalid_grant: the code was exchanged already");
            refreshToken = Wire.NewToken();
        }

        // No token here ever expires, whatever expires_in_seconds says.
        return Reply.Json(new JObject
        {
            ["status"] = Success,
            ["access_token"] = Wire.NewToken(),
            ["refresh_token"] = refreshToken,
            ["expires_in_seconds"] = TokenLifetimeSeconds,
        });
    }

    private Reply CurrentUser(Call call)
        => Reply.Json(new JObject
        {
            ["status"] = Success,
            ["user"] = new JObject { ["id"] = "1", ["name"] = Wire.UserName, ["login"] = Wire.UserMail, ["avatar_url"] = null },
        });

    private Reply FolderItems(Call call)
    {
        var folder = _folder.FolderPathOf(call.Arg("id"));
        if (folder == null)
            return Reply.Error(404, "no such folder");
        return Reply.Json(new JObject { ["status"] = Success, ["items"] = new JArray(_folder.Children(folder).Select(ItemEntry)) });
    }

    /// <summary>
    /// Files and folders whose name holds the query, or documents whose text does, ignoring case.
    /// </summary>
    private Reply SearchItems(Call call)
    {
        var query = call.Json.Value<string>("query") ?? string.Empty;
        if (query.Trim().Length == 0)
            return Reply.Error(400, "empty query");
        var offset = call.Json.Value<int?>("offset") ?? 0;
        var limit = call.Json.Value<int?>("limit") ?? 30;

        var hits = AllItems(_folder.Root)
            .Where(p => Contains(Path.GetFileName(p), query)
                || (File.Exists(p) && DocumentText.Paragraphs(p) is { } text && text.Any(t => Contains(t, query))))
            .ToList();
        return Reply.Json(new JObject
        {
            ["status"] = Success,
            ["items"] = new JArray(hits.Skip(offset).Take(limit).Select(ItemEntry)),
            ["total_count"] = hits.Count,
        });
    }

    private Reply CreateFolder(Call call)
    {
        var name = call.Json.Value<string>("name");
        var parent = _folder.FolderPathOf(call.Json.Value<string>("parent_id") ?? _folder.RootId);
        if (parent == null)
            return Reply.Error(404, "no such parent folder");
        if (!LocalFolder.IsPlainName(name))
            return Reply.Error(400, "not a valid folder name");
        var path = Path.Combine(parent, name!);
        if (File.Exists(path) || Directory.Exists(path))
            return Conflict(path, "item_name_in_use");
        Directory.CreateDirectory(path);
        return Entry(path);
    }

    private Reply UpdateFolder(Call call) => MoveItem(call, _folder.FolderPathOf(call.Arg("id")));

    private Reply UpdateFile(Call call) => MoveItem(call, _folder.FilePathOf(call.Arg("id")));

    /// <summary>
    /// Renames (name) and/or moves (parent_id) the item.
    /// </summary>
    private Reply MoveItem(Call call, string? path)
    {
        if (path == null || call.Arg("id") == _folder.RootId)
            return Reply.Error(404, "no such item");
        var name = call.Json.Value<string>("name") ?? Path.GetFileName(path);
        var parentId = call.Json.Value<string>("parent_id");
        var parent = parentId == null ? Path.GetDirectoryName(path)! : _folder.FolderPathOf(parentId);
        if (parent == null)
            return Reply.Error(404, "no such parent folder");
        if (!LocalFolder.IsPlainName(name))
            return Reply.Error(400, "not a valid name");
        var target = Path.Combine(parent, name);
        if (Directory.Exists(path) && (parent + Path.DirectorySeparatorChar).StartsWith(path + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            return Reply.Error(400, "a folder cannot move into itself");
        if (!string.Equals(target, path, StringComparison.Ordinal))
        {
            if (File.Exists(target) || Directory.Exists(target))
                return Conflict(target, "item_name_in_use");
            _folder.Move(call.Arg("id"), target);
        }
        return Entry(target);
    }

    /// <summary>
    /// Refuses a folder that is not empty unless recursive=true.
    /// </summary>
    private Reply DeleteFolder(Call call)
    {
        var id = call.Arg("id");
        var folder = _folder.FolderPathOf(id);
        if (folder == null || id == _folder.RootId)
            return Reply.Error(404, "no such folder");
        if (call.Query("recursive") != "true" && _folder.Children(folder).Any())
            return Reply.Error(400, "folder_not_empty");
        _folder.Delete(id);
        return Reply.Json(new JObject { ["status"] = Success });
    }

    private Reply DeleteFile(Call call)
    {
        var id = call.Arg("id");
        if (_folder.FilePathOf(id) == null)
            return Reply.Error(404, "no such file");
        _folder.Delete(id);
        return Reply.Json(new JObject { ["status"] = Success });
    }

    /// <summary>
    /// Whether a new file of that name may go into the folder: a name in use is a CONFLICT answer
    /// carrying the file already there.
    /// </summary>
    private Reply PreflightNewFile(Call call)
    {
        var folder = _folder.FolderPathOf(call.Json.Value<string>("folder_id") ?? string.Empty);
        var name = call.Json.Value<string>("file_name");
        if (folder == null)
            return Reply.Error(404, "no such folder");
        if (!LocalFolder.IsPlainName(name))
            return Reply.Error(400, "not a valid file name");
        var path = Path.Combine(folder, name!);
        return File.Exists(path) || Directory.Exists(path)
            ? Reply.Json(ConflictBody(path, "item_name_in_use"))
            : Reply.Json(new JObject { ["status"] = Success });
    }

    private Reply PreflightNewVersion(Call call)
        => _folder.FilePathOf(call.Arg("id")) == null
            ? Reply.Error(404, "no such file")
            : Reply.Json(new JObject { ["status"] = Success });

    private Reply UploadNewFile(Call call)
    {
        var folder = _folder.FolderPathOf(call.Json.Value<string>("folder_id") ?? string.Empty);
        var name = call.Json.Value<string>("file_name");
        if (folder == null)
            return Reply.Error(404, "no such folder");
        if (!LocalFolder.IsPlainName(name))
            return Reply.Error(400, "not a valid file name");
        var path = Path.Combine(folder, name!);
        if (File.Exists(path) || Directory.Exists(path))
            return Conflict(path, "item_name_in_use");
        var id = _folder.WriteFile(path, Convert.FromBase64String(call.Json.Value<string>("content") ?? string.Empty));
        return Reply.Json(new JObject { ["status"] = Success, ["file_id"] = id, ["file_name"] = name });
    }

    /// <summary>
    /// New content for the file; the content it had becomes an earlier version. A different
    /// file_name also renames it.
    /// </summary>
    private Reply UploadNewVersion(Call call)
    {
        var id = call.Arg("id");
        var path = _folder.FilePathOf(id);
        if (path == null)
            return Reply.Error(404, "no such file");
        _folder.WriteFile(path, Convert.FromBase64String(call.Json.Value<string>("content") ?? string.Empty));
        var name = call.Json.Value<string>("file_name");
        if (LocalFolder.IsPlainName(name) && name != Path.GetFileName(path))
        {
            var target = Path.Combine(Path.GetDirectoryName(path)!, name!);
            if (File.Exists(target) || Directory.Exists(target))
                return Conflict(target, "item_name_in_use");
            _folder.Move(id, target);
            path = target;
        }
        return Reply.Json(new JObject { ["status"] = Success, ["file_id"] = id, ["file_name"] = Path.GetFileName(path) });
    }

    private Reply Download(Call call)
        => _folder.FilePathOf(call.Arg("id")) is { } path
            ? Reply.Bytes(File.ReadAllBytes(path))
            : Reply.Error(404, "no such file");

    /// <summary>
    /// The earlier versions, newest first (the current content is the file itself).
    /// </summary>
    private Reply Versions(Call call)
    {
        var id = call.Arg("id");
        if (_folder.FilePathOf(id) == null)
            return Reply.Error(404, "no such file");
        var versions = _folder.Record(id).Versions.AsEnumerable().Reverse().Select(v => new JObject
        {
            ["id"] = v.Id,
            ["version_number"] = v.Number.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["name"] = v.Name,
            ["size"] = v.Size,
            ["modified_at"] = Wire.Time(v.ModifiedAt),
            ["modified_by"] = new JObject { ["name"] = Wire.UserName },
        }).ToList();
        return Reply.Json(new JObject { ["status"] = Success, ["versions"] = new JArray(versions), ["total_count"] = versions.Count });
    }

    private Reply DownloadVersion(Call call)
    {
        var id = call.Arg("id");
        var path = _folder.FilePathOf(id);
        if (path == null)
            return Reply.Error(404, "no such file");
        if (call.Arg("version") == CurrentVersionId(id))
            return Reply.Bytes(File.ReadAllBytes(path));
        return _folder.VersionContent(id, call.Arg("version")) is { } content
            ? Reply.Bytes(content)
            : Reply.Error(404, "no such version");
    }

    private Reply FileInfo(Call call)
        => _folder.FilePathOf(call.Arg("id")) is { } path ? Entry(path) : Reply.Error(404, "no such file");

    private Reply Lock(Call call)
    {
        var id = call.Arg("id");
        var path = _folder.FilePathOf(id);
        if (path == null)
            return Reply.Error(404, "no such file");
        var expiresAt = call.Json.Value<string>("expires_at");
        _folder.Record(id).Lock = new LockRecord
        {
            CreatedAt = DateTime.UtcNow,
            ExpiresAt = expiresAt == null ? null : DateTime.Parse(expiresAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal),
            IsDownloadPrevented = call.Json.Value<bool?>("is_download_prevented") ?? false,
        };
        _folder.Save();
        return Entry(path);
    }

    private Reply Unlock(Call call)
    {
        var id = call.Arg("id");
        var path = _folder.FilePathOf(id);
        if (path == null)
            return Reply.Error(404, "no such file");
        _folder.Record(id).Lock = null;
        _folder.Save();
        return Entry(path);
    }

    private Reply SetSharedLink(Call call)
    {
        var id = call.Arg("id");
        var path = _folder.FilePathOf(id);
        if (path == null)
            return Reply.Error(404, "no such file");
        var record = _folder.Record(id);
        var link = record.Links.FirstOrDefault() ?? new LinkRecord { Id = Guid.NewGuid().ToString("N") };
        link.Access = call.Json.Value<string>("access") ?? (link.Access.Length == 0 ? "open" : link.Access);
        link.ExpiresAt = call.Json.Value<string>("unshared_at") ?? link.ExpiresAt;
        link.Password = call.Json.Value<string>("password") ?? link.Password;
        link.CanDownload = call.Json.Value<bool?>("can_download") ?? link.CanDownload;
        record.Links = new() { link };
        _folder.Save();
        return Entry(path);
    }

    private Reply RemoveSharedLink(Call call)
    {
        var id = call.Arg("id");
        var path = _folder.FilePathOf(id);
        if (path == null)
            return Reply.Error(404, "no such file");
        _folder.Record(id).Links.Clear();
        _folder.Save();
        return Entry(path);
    }

    private Reply OpenSharedLink(Call call)
    {
        var link = call.Arg("link");
        foreach (var path in _folder.FilesUnder(_folder.Root))
        {
            var record = _folder.Record(_folder.IdOf(path));
            if (record.Links.FirstOrDefault(l => l.Id == link) is not { } found)
                continue;
            if (found.CanDownload == false || (found.ExpiresAt != null && DateTime.Parse(found.ExpiresAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal) < DateTime.UtcNow))
                return Reply.Error(403, "the link does not allow this");
            return Reply.Bytes(File.ReadAllBytes(path));
        }
        return Reply.Error(404, "no such link");
    }

    private Reply Entry(string path) => Reply.Json(new JObject { ["status"] = Success, ["entry"] = Detail(path) });

    private Reply Conflict(string path, string errorCode) => Reply.Json(ConflictBody(path, errorCode), 409);

    private JObject ConflictBody(string existing, string errorCode) => new()
    {
        ["status"] = "CONFLICT",
        ["message"] = "an item named " + Path.GetFileName(existing) + " is already there",
        ["conflict"] = new JObject
        {
            ["existing_file_id"] = _folder.IdOf(existing),
            ["sha1"] = File.Exists(existing) ? Wire.Sha1(File.ReadAllBytes(existing)) : null,
            ["error_code"] = errorCode,
        },
    };

    private JObject ItemEntry(string path) => new()
    {
        ["type"] = Directory.Exists(path) ? "folder" : "file",
        ["id"] = _folder.IdOf(path),
        ["name"] = Path.GetFileName(path),
    };

    /// <summary>
    /// The full item (the "l" shape): size, SHA-1 and current version, modification, parent, lock
    /// and shared link.
    /// </summary>
    private JObject Detail(string path)
    {
        var id = _folder.IdOf(path);
        var record = _folder.Record(id);
        var user = new JObject { ["id"] = "1", ["name"] = Wire.UserName, ["login"] = Wire.UserMail };
        var isFolder = Directory.Exists(path);
        var detail = new JObject
        {
            ["type"] = isFolder ? "folder" : "file",
            ["id"] = id,
            ["name"] = id == _folder.RootId ? "All Files" : Path.GetFileName(path),
            ["modified_at"] = Wire.Time(isFolder ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path)),
            ["modified_by"] = user,
        };
        if (_folder.ParentIdOf(path) is { } parentId)
            detail["parent"] = new JObject { ["id"] = parentId };
        if (isFolder)
            return detail;

        var content = File.ReadAllBytes(path);
        var sha1 = Wire.Sha1(content);
        detail["size"] = content.LongLength;
        detail["sha1"] = sha1;
        detail["file_version"] = new JObject { ["id"] = CurrentVersionId(id), ["sha1"] = sha1 };

        if (record.Lock is { } fileLock && (fileLock.ExpiresAt == null || fileLock.ExpiresAt > DateTime.UtcNow))
            detail["lock"] = new JObject
            {
                ["created_by"] = user,
                ["created_at"] = Wire.Time(fileLock.CreatedAt),
                ["expired_at"] = fileLock.ExpiresAt is { } expires ? Wire.Time(expires) : null,
                ["is_download_prevented"] = fileLock.IsDownloadPrevented,
            };

        if (record.Links.FirstOrDefault() is { } link)
        {
            var url = new Uri(_server.BaseAddress, "box/s/" + link.Id).ToString();
            detail["shared_link"] = new JObject
            {
                ["url"] = url,
                ["access"] = link.Access,
                ["download_url"] = link.CanDownload == false ? null : url,
                ["unshared_at"] = link.ExpiresAt,
                ["permissions"] = new JObject { ["can_download"] = link.CanDownload ?? true },
            };
        }
        return detail;
    }

    /// <summary>
    /// The current content's version id: one past the earlier versions.
    /// </summary>
    private string CurrentVersionId(string id) => id + "-v" + (_folder.Record(id).Versions.Count + 1);

    private System.Collections.Generic.IEnumerable<string> AllItems(string folder)
        => _folder.Children(folder).SelectMany(p => Directory.Exists(p) ? new[] { p }.Concat(AllItems(p)) : new[] { p });

    private static bool Contains(string text, string query) => text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
}
