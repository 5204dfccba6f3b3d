// Stands in for the SharePoint module of the local Elsa server (paths /sharepoint/*), which the
// add-in's SharePointIntegrationHttpService calls: the sites are the sub-folders of a local folder,
// <data>/sharepoint, each holding its document library, and every answer has the shapes of
// SharePointIntegrationHttpService.Dto.cs (camelCase JSON).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Elsa.Servers;

internal sealed class SharePoint : FolderModule
{
    private const string AccessTokenHeader = "x-sharepoint-access-token";

    public SharePoint(StandInServer server) : base(server, "sharepoint", "sites")
    {
    }

    public void Register()
    {
        _server.Map("POST", "/sharepoint/login", Login);
        _server.Map("POST", "/sharepoint/me", Signed(Me));
        _server.Map("POST", "/sharepoint/sites", Signed(Sites));
        _server.Map("POST", "/sharepoint/sites/by-path", Signed(SiteByPath));
        _server.Map("POST", "/sharepoint/items/root", Signed(RootItems));
        _server.Map("POST", "/sharepoint/items/children", Signed(FolderItems));
        _server.Map("POST", "/sharepoint/files/search", Signed(SearchFiles));
        _server.Map("POST", "/sharepoint/search/advanced", Signed(AdvancedSearch));
        _server.Map("POST", "/sharepoint/files/download", Signed(Download));
        _server.Map("POST", "/sharepoint/files/versions", Signed(Versions));
        _server.Map("POST", "/sharepoint/files/versions/download", Signed(DownloadVersion));
        _server.Map("POST", "/sharepoint/files/delete", Signed(DeleteFile));
        _server.Map("POST", "/sharepoint/files/update", Signed(call => MoveItem(call, "fileId")));
        _server.Map("POST", "/sharepoint/files/checkout", Signed(Checkout));
        _server.Map("POST", "/sharepoint/files/checkin", Signed(Checkin));
        _server.Map("POST", "/sharepoint/folders/create", Signed(CreateFolder));
        _server.Map("POST", "/sharepoint/folders/delete", Signed(DeleteFolder));
        _server.Map("POST", "/sharepoint/folders/update", Signed(call => MoveItem(call, "folderId")));
        _server.Map("POST", "/sharepoint/sharing-links/create", Signed(CreateSharingLink));
        _server.Map("POST", "/sharepoint/sharing-links/delete", Signed(DeleteSharingLink));
        _server.Map("POST", "/sharepoint/upload/sites/(?<site>[^/]+)/drive-items/(?<parent>[^/]+)/children/(?<name>[^/]+)/content", Signed(Upload));
        _server.Map("POST", "/sharepoint/upload-version/sites/(?<site>[^/]+)/drive-items/(?<id>[^/]+)", Signed(UploadVersion));

        // Where the items' webUrl and the sharing links point: the file's content.
        _server.Map("GET", "/sharepoint/web/(?<id>[^/]+)(?:/.*)?", OpenWebUrl);
    }

    /// <summary>
    /// Every call but the login carries the access token. A token past its expiry
    /// (x-sharepoint-token-expires-at) is renewed when a refresh token comes with it, and the new
    /// one goes back in the x-sharepoint-new-* headers; without a refresh token the caller is told
    /// to clear its tokens.
    /// </summary>
    private static Func<Call, Reply> Signed(Func<Call, Reply> handler) => call =>
    {
        if (string.IsNullOrEmpty(call.Header(AccessTokenHeader)))
            return Reply.Error(401, "no SharePoint access token");

        var expired = long.TryParse(call.Header("x-sharepoint-token-expires-at"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var expiresAt)
                      && expiresAt <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (!expired)
            return handler(call);

        var refreshToken = call.Header("x-sharepoint-refresh-token");
        if (string.IsNullOrEmpty(refreshToken))
            return Reply.Error(401, "the access token has expired").With("x-sharepoint-clear-tokens", "1");

        return handler(call)
            .With("x-sharepoint-new-access-token", Wire.NewToken())
            .With("x-sharepoint-new-refresh-token", refreshToken!)
            .With("x-sharepoint-new-expires-in", TokenLifetimeSeconds.ToString(CultureInfo.InvariantCulture));
    };

    private Reply Login(Call call) => Reply.Json(new JObject
    {
        ["access_token"] = Wire.NewToken(),
        ["refresh_token"] = Wire.NewToken(),
        ["expires_in"] = TokenLifetimeSeconds,
        ["scope"] = "Sites.ReadWrite.All",
        ["token_type"] = "Bearer",
    });

    private Reply Me(Call call) => Reply.Json(new JObject
    {
        ["user"] = new JObject
        {
            ["id"] = "1",
            ["displayName"] = Wire.UserName,
            ["mail"] = Wire.UserMail,
            ["userPrincipalName"] = Wire.UserMail,
        },
    });

    /// <summary>
    /// The sites whose name holds the search text (all without one), at most top of them.
    /// </summary>
    private Reply Sites(Call call)
    {
        var search = call.Json.Value<string>("search");
        var sites = _folder.Children(_folder.Root).Where(Directory.Exists)
            .Where(site => string.IsNullOrEmpty(search) || Path.GetFileName(site).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
            .Take(call.Json.Value<int?>("top") ?? int.MaxValue)
            .Select(Site);
        return Reply.Json(new JObject { ["sites"] = new JArray(sites) });
    }

    /// <summary>
    /// The site named by the last segment of the server-relative path (e.g. /sites/Legal).
    /// </summary>
    private Reply SiteByPath(Call call)
    {
        var name = (call.Json.Value<string>("path") ?? string.Empty).TrimEnd('/').Split('/').Last();
        var site = Path.Combine(_folder.Root, name);
        return LocalFolder.IsPlainName(name) && Directory.Exists(site) ? Reply.Json(Site(site)) : Reply.Error(404, "no such site");
    }

    private Reply RootItems(Call call)
        => SitePath(call.Json.Value<string>("siteId")) is { } site
            ? Reply.Json(new JObject { ["value"] = new JArray(_folder.Children(site).Select(Item)) })
            : Reply.Error(404, "no such site");

    private Reply FolderItems(Call call)
        => FolderIn(call, "folderId") is { } folder
            ? Reply.Json(new JObject { ["value"] = new JArray(_folder.Children(folder).Select(Item)) })
            : Reply.Error(404, "no such folder");

    /// <summary>
    /// Files of the site whose name or document text holds the query; skipToken is the offset of
    /// the page, and the next page's comes back in paging.next_link.skip_token.
    /// </summary>
    private Reply SearchFiles(Call call)
    {
        var site = SitePath(call.Json.Value<string>("siteId"));
        if (site == null)
            return Reply.Error(404, "no such site");
        var query = call.Json.Value<string>("query") ?? string.Empty;
        var hits = _folder.FilesUnder(site).Where(file => Matches(file, query)).ToList();
        var from = int.TryParse(call.Json.Value<string>("skipToken"), NumberStyles.None, CultureInfo.InvariantCulture, out var skip) ? skip : 0;
        var top = call.Json.Value<int?>("top") ?? 25;
        var reply = new JObject { ["value"] = new JArray(hits.Skip(from).Take(top).Select(Item)) };
        if (from + top < hits.Count)
            reply["paging"] = new JObject { ["next_link"] = new JObject { ["skip_token"] = (from + top).ToString(CultureInfo.InvariantCulture) } };
        return Reply.Json(reply);
    }

    /// <summary>
    /// Files of the given sites (all without siteIds) filtered by keyword, extension, size and
    /// dates, sorted by name, size, createdAt or updatedAt, paged by from and pageSize.
    /// </summary>
    private Reply AdvancedSearch(Call call)
    {
        var json = call.Json;
        var siteIds = (json["siteIds"] as JArray)?.Values<string>().ToList();
        var sites = _folder.Children(_folder.Root).Where(Directory.Exists)
            .Where(site => siteIds == null || siteIds.Count == 0 || siteIds.Contains(_folder.IdOf(site)));
        var query = json.Value<string>("query") ?? string.Empty;
        var extensions = (json["fileExtensions"] as JArray)?.Values<string>().Select(e => "." + e!.TrimStart('.').ToLowerInvariant()).ToList();
        var size = json["size"] as JObject;
        var created = Range(json["createdAt"] as JObject);
        var updated = Range(json["updatedAt"] as JObject);

        IEnumerable<FileInfo> files = sites.SelectMany(_folder.FilesUnder).Select(f => new FileInfo(f))
            .Where(f => query.Length == 0 || Matches(f.FullName, query))
            .Where(f => extensions == null || extensions.Count == 0 || extensions.Contains(f.Extension.ToLowerInvariant()))
            .Where(f => (size?.Value<long?>("min") ?? 0) <= f.Length && f.Length <= (size?.Value<long?>("max") ?? long.MaxValue))
            .Where(f => created.From <= f.CreationTimeUtc && f.CreationTimeUtc <= created.To)
            .Where(f => updated.From <= f.LastWriteTimeUtc && f.LastWriteTimeUtc <= updated.To);

        var sort = json["sort"] as JObject;
        Func<FileInfo, object> key = sort?.Value<string>("property") switch
        {
            "size" => f => f.Length,
            "createdAt" or "createdDateTime" => f => f.CreationTimeUtc,
            "updatedAt" or "lastModifiedDateTime" => f => f.LastWriteTimeUtc,
            _ => f => f.Name,
        };
        files = sort?.Value<bool?>("desc") == true ? files.OrderByDescending(key) : files.OrderBy(key);

        var all = files.ToList();
        var from = json.Value<int?>("from") ?? 0;
        var pageSize = json.Value<int?>("pageSize") ?? 25;
        var reply = new JObject
        {
            ["value"] = new JArray(all.Skip(from).Take(pageSize).Select(f => Item(f.FullName))),
            ["total"] = all.Count,
        };
        if (from + pageSize < all.Count)
            reply["nextFrom"] = from + pageSize;
        return Reply.Json(reply);
    }

    private Reply Download(Call call)
        => FileIn(call) is { } file ? Reply.Bytes(File.ReadAllBytes(file)) : Reply.Error(404, "no such file");

    /// <summary>
    /// The current version first, then the earlier ones, newest first.
    /// </summary>
    private Reply Versions(Call call)
    {
        var file = FileIn(call);
        if (file == null)
            return Reply.Error(404, "no such file");
        var id = _folder.IdOf(file);
        var record = _folder.Record(id);
        var user = new JObject { ["user"] = new JObject { ["displayName"] = Wire.UserName, ["email"] = Wire.UserMail } };
        var versions = new JArray(new JObject
        {
            ["id"] = CurrentVersionLabel(id),
            ["size"] = new FileInfo(file).Length,
            ["lastModifiedDateTime"] = Wire.Time(File.GetLastWriteTimeUtc(file)),
            ["lastModifiedBy"] = user,
        });
        foreach (var version in record.Versions.AsEnumerable().Reverse())
            versions.Add(new JObject
            {
                ["id"] = version.Number + ".0",
                ["size"] = version.Size,
                ["lastModifiedDateTime"] = Wire.Time(version.ModifiedAt),
                ["lastModifiedBy"] = user.DeepClone(),
            });
        return Reply.Json(new JObject { ["value"] = versions });
    }

    private Reply DownloadVersion(Call call)
    {
        var file = FileIn(call);
        if (file == null)
            return Reply.Error(404, "no such file");
        var id = _folder.IdOf(file);
        var label = call.Json.Value<string>("versionId") ?? string.Empty;
        if (label == CurrentVersionLabel(id))
            return Reply.Bytes(File.ReadAllBytes(file));
        var version = _folder.Record(id).Versions.FirstOrDefault(v => v.Number + ".0" == label);
        return version != null && _folder.VersionContent(id, version.Id) is { } content
            ? Reply.Bytes(content)
            : Reply.Error(404, "no such version");
    }

    private Reply DeleteFile(Call call)
    {
        var file = FileIn(call);
        if (file == null)
            return Reply.Error(404, "no such file");
        _folder.Delete(_folder.IdOf(file));
        return Status();
    }

    private Reply DeleteFolder(Call call)
    {
        var folder = FolderIn(call, "folderId");
        if (folder == null || Path.GetDirectoryName(folder) == _folder.Root)
            return Reply.Error(404, "no such folder");
        if (call.Json.Value<bool?>("recursive") != true && _folder.Children(folder).Any())
            return Reply.Error(409, "the folder is not empty");
        _folder.Delete(_folder.IdOf(folder));
        return Status();
    }

    /// <summary>
    /// Renames (newName) and/or moves (newParentId, a folder of the same site) a file or folder.
    /// </summary>
    private Reply MoveItem(Call call, string idField)
    {
        var path = idField == "fileId" ? FileIn(call) : FolderIn(call, idField);
        var site = SitePath(call.Json.Value<string>("siteId"));
        if (path == null || site == null || path == site)
            return Reply.Error(404, "no such item");
        var parentId = call.Json.Value<string>("newParentId");
        var parent = parentId == null ? Path.GetDirectoryName(path)! : FolderOfSite(site, parentId);
        var name = call.Json.Value<string>("newName") ?? Path.GetFileName(path);
        if (parent == null)
            return Reply.Error(404, "no such parent folder");
        if (!LocalFolder.IsPlainName(name))
            return Reply.Error(400, "not a valid name");
        if (Directory.Exists(path) && (parent + Path.DirectorySeparatorChar).StartsWith(path + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            return Reply.Error(400, "a folder cannot move into itself");
        var target = Path.Combine(parent, name);
        if (target != path)
        {
            if (File.Exists(target) || Directory.Exists(target))
                return Reply.Error(409, "an item of that name is already there");
            _folder.Move(_folder.IdOf(path), target);
        }
        return Reply.Json(Item(target));
    }

    private Reply CreateFolder(Call call)
    {
        var site = SitePath(call.Json.Value<string>("siteId"));
        var parent = site == null ? null : FolderOfSite(site, call.Json.Value<string>("parentId") ?? "root");
        var name = call.Json.Value<string>("name");
        if (parent == null)
            return Reply.Error(404, "no such parent folder");
        if (!LocalFolder.IsPlainName(name))
            return Reply.Error(400, "not a valid folder name");
        var path = Path.Combine(parent, name!);
        if (File.Exists(path) || Directory.Exists(path))
        {
            switch (call.Json.Value<string>("conflictBehavior"))
            {
                case "replace" when Directory.Exists(path):
                    return Reply.Json(Item(path));
                case "rename":
                    path = Path.Combine(parent, LocalFolder.FreeName(parent, name!));
                    break;
                default:
                    return Reply.Error(409, "an item of that name is already there");
            }
        }
        Directory.CreateDirectory(path);
        return Reply.Json(Item(path));
    }

    private Reply Checkout(Call call)
    {
        var file = FileIn(call);
        if (file == null)
            return Reply.Error(404, "no such file");
        var record = _folder.Record(_folder.IdOf(file));
        if (record.CheckedOutBy != null)
            return Reply.Error(409, "the file is checked out by " + record.CheckedOutBy);
        record.CheckedOutBy = Wire.UserName;
        _folder.Save();
        return Status();
    }

    /// <summary>
    /// Ends the check-out; the comment goes with the current version.
    /// </summary>
    private Reply Checkin(Call call)
    {
        var file = FileIn(call);
        if (file == null)
            return Reply.Error(404, "no such file");
        var record = _folder.Record(_folder.IdOf(file));
        if (record.CheckedOutBy == null)
            return Reply.Error(409, "the file is not checked out");
        record.CheckedOutBy = null;
        record.CurrentComment = call.Json.Value<string>("comment") ?? record.CurrentComment;
        _folder.Save();
        return Status();
    }

    /// <summary>
    /// access view (anyone), org (the organisation) or edit (the people given); the link opens the
    /// file's content.
    /// </summary>
    private Reply CreateSharingLink(Call call)
    {
        var file = FileIn(call);
        if (file == null)
            return Reply.Error(404, "no such file");
        var id = _folder.IdOf(file);
        var access = call.Json.Value<string>("access") ?? "view";
        var link = new LinkRecord
        {
            Id = Guid.NewGuid().ToString("N"),
            Access = access,
            CanDownload = call.Json.Value<bool?>("allowDownload"),
            Password = call.Json.Value<string>("password"),
            ExpiresAt = call.Json.Value<string>("expirationDateTime"),
        };
        _folder.Record(id).Links.Add(link);
        _folder.Save();
        return Reply.Json(new JObject
        {
            ["id"] = link.Id,
            ["link"] = new JObject
            {
                ["webUrl"] = WebUrl(id) + "?link=" + link.Id,
                ["type"] = access == "edit" ? "edit" : "view",
                ["scope"] = access switch { "org" => "organization", "edit" => "users", _ => "anonymous" },
                ["preventsDownload"] = link.CanDownload == false,
            },
            ["expirationDateTime"] = link.ExpiresAt,
            ["hasPassword"] = !string.IsNullOrEmpty(link.Password),
        });
    }

    private Reply DeleteSharingLink(Call call)
    {
        var file = FileIn(call);
        if (file == null)
            return Reply.Error(404, "no such file");
        var record = _folder.Record(_folder.IdOf(file));
        if (record.Links.RemoveAll(l => l.Id == call.Json.Value<string>("permissionId")) == 0)
            return Reply.Error(404, "no such sharing link");
        _folder.Save();
        return Status();
    }

    /// <summary>
    /// A new file in the folder, or, for a name in use, by conflictBehavior: a new version of it
    /// (replace), a file under a free name (rename), or 409 (fail).
    /// </summary>
    private Reply Upload(Call call)
    {
        var site = SitePath(call.Arg("site"));
        var parent = site == null ? null : FolderOfSite(site, call.Arg("parent"));
        var name = call.Arg("name");
        if (parent == null)
            return Reply.Error(404, "no such folder");
        if (!LocalFolder.IsPlainName(name))
            return Reply.Error(400, "not a valid file name");
        var path = Path.Combine(parent, name);
        if (File.Exists(path) || Directory.Exists(path))
        {
            switch (call.Query("conflictBehavior"))
            {
                case "replace" when File.Exists(path):
                    break;
                case "rename":
                    path = Path.Combine(parent, LocalFolder.FreeName(parent, name));
                    break;
                default:
                    return Reply.Error(409, "an item of that name is already there");
            }
        }
        _folder.WriteFile(path, call.Body);
        return Reply.Json(Item(path));
    }

    private Reply UploadVersion(Call call)
    {
        var site = SitePath(call.Arg("site"));
        var file = _folder.FilePathOf(call.Arg("id"));
        if (site == null || file == null || !file.StartsWith(site + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            return Reply.Error(404, "no such file");
        _folder.WriteFile(file, call.Body);
        return Reply.Json(Item(file));
    }

    private Reply OpenWebUrl(Call call)
    {
        var id = call.Arg("id");
        var file = _folder.FilePathOf(id);
        if (file == null)
            return Reply.Error(404, "no such file");
        if (call.Query("link") is { } linkId)
        {
            var link = _folder.Record(id).Links.FirstOrDefault(l => l.Id == linkId);
            if (link == null || link.CanDownload == false
                || (link.ExpiresAt != null && DateTimeOffset.Parse(link.ExpiresAt, CultureInfo.InvariantCulture) < DateTimeOffset.UtcNow))
                return Reply.Error(403, "the link does not allow this");
        }
        return Reply.Bytes(File.ReadAllBytes(file));
    }

    private JObject Site(string site)
    {
        var name = Path.GetFileName(site);
        return new JObject
        {
            ["id"] = _folder.IdOf(site),
            ["name"] = name,
            ["displayName"] = name,
            ["webUrl"] = new Uri(_server.BaseAddress, "sites/" + Uri.EscapeDataString(name)).ToString(),
            ["description"] = "Documents in " + site,
        };
    }

    private JObject Item(string path)
    {
        var id = _folder.IdOf(path);
        var isFolder = Directory.Exists(path);
        var item = new JObject
        {
            ["id"] = id,
            ["name"] = Path.GetFileName(path),
            ["size"] = isFolder ? _folder.FilesUnder(path).Sum(f => new FileInfo(f).Length) : new FileInfo(path).Length,
            ["webUrl"] = WebUrl(id) + "/" + Uri.EscapeDataString(Path.GetFileName(path)),
            ["createdDateTime"] = Wire.Time(isFolder ? Directory.GetCreationTimeUtc(path) : File.GetCreationTimeUtc(path)),
            ["lastModifiedDateTime"] = Wire.Time(isFolder ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path)),
            ["parentReference"] = new JObject { ["id"] = _folder.IdOf(Path.GetDirectoryName(path)!) },
        };
        if (isFolder)
            item["folder"] = new JObject { ["childCount"] = _folder.Children(path).Count() };
        else
            item["file"] = new JObject { ["mimeType"] = MimeType(path) };
        return item;
    }

    private string WebUrl(string id) => new Uri(_server.BaseAddress, "sharepoint/web/" + id).ToString();

    private string CurrentVersionLabel(string id) => (_folder.Record(id).Versions.Count + 1) + ".0";

    /// <summary>
    /// A site's folder by its id (or its name).
    /// </summary>
    private string? SitePath(string? siteId)
    {
        if (string.IsNullOrEmpty(siteId))
            return null;
        var byId = _folder.FolderPathOf(siteId!);
        if (byId != null && Path.GetDirectoryName(byId) == _folder.Root)
            return byId;
        var byName = Path.Combine(_folder.Root, siteId!);
        return LocalFolder.IsPlainName(siteId) && Directory.Exists(byName) ? byName : null;
    }

    /// <summary>
    /// A folder of the site by its id; "root" (or the site's own id) is the site's library root.
    /// </summary>
    private string? FolderOfSite(string site, string folderId)
    {
        if (folderId == "root")
            return site;
        var folder = _folder.FolderPathOf(folderId);
        return folder != null && (folder == site || folder.StartsWith(site + Path.DirectorySeparatorChar, StringComparison.Ordinal)) ? folder : null;
    }

    private string? FolderIn(Call call, string idField)
        => SitePath(call.Json.Value<string>("siteId")) is { } site ? FolderOfSite(site, call.Json.Value<string>(idField) ?? string.Empty) : null;

    private string? FileIn(Call call)
    {
        var site = SitePath(call.Json.Value<string>("siteId"));
        var file = _folder.FilePathOf(call.Json.Value<string>("fileId") ?? string.Empty);
        return site != null && file != null && file.StartsWith(site + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? file : null;
    }

    private static bool Matches(string file, string query)
        => Path.GetFileName(file).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
           || (DocumentText.Paragraphs(file) is { } text && text.Any(t => t.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0));

    private static (DateTime From, DateTime To) Range(JObject? range)
        => (Parse(range?.Value<string>("from")) ?? DateTime.MinValue, Parse(range?.Value<string>("to")) ?? DateTime.MaxValue);

    private static DateTime? Parse(string? time)
        => DateTimeOffset.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value) ? value.UtcDateTime : null;

    private static string MimeType(string file) => Path.GetExtension(file).ToLowerInvariant() switch
    {
        ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ".pptx" => "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        ".pdf" => "application/pdf",
        ".txt" => "text/plain",
        _ => "application/octet-stream",
    };

    private static Reply Status() => Reply.Json(new JObject { ["status"] = Success });
}
