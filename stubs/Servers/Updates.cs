// Stands in for the add-in's update server, which AutoUpdate/Client/AutoUpdateClient asks
// (GET {update URL}api/update/{installer name}): the packages are files in a local folder,
// <data>/updates/<installer name>/<version>.<ext>, and canary packages in its "canary" sub-folder.
using System;
using System.IO;
using System.Linq;

namespace Elsa.Servers;

internal sealed class Updates
{
    private readonly StandInServer _server;

    public Updates(StandInServer server)
    {
        _server = server;
    }

    public void Register()
    {
        // Any path prefix: the update URL in the settings may name one.
        _server.Map("GET", "(?<base>.*)/api/update/(?<name>[^/]+)", Update);
    }

    /// <summary>
    /// 200 with the newest package and its version in X-Elsa-Version when it is newer than the
    /// caller's X-Elsa-Version; 304 when the caller has it already; 204 when there is no package.
    /// </summary>
    private Reply Update(Call call)
    {
        if (call.Bearer == null)
            return Reply.Error(401, "no bearer token");
        var name = call.Arg("name");
        if (!LocalFolder.IsPlainName(name))
            return Reply.Error(400, "not an installer name");

        var folder = Path.Combine(_server.DataFolder, "updates", name);
        var folders = call.Header("X-Elsa-Auto-Update") == "use-canary"
            ? new[] { folder, Path.Combine(folder, "canary") }
            : new[] { folder };
        var newest = folders.Where(Directory.Exists)
            .SelectMany(Directory.GetFiles)
            .Select(file => (File: file, Version: ParseVersion(Path.GetFileNameWithoutExtension(file))))
            .Where(package => package.Version != null)
            .OrderByDescending(package => package.Version)
            .FirstOrDefault();
        if (newest.File == null)
            return Reply.Empty(204);

        var current = ParseVersion(call.Header("X-Elsa-Version"));
        if (current != null && current >= newest.Version)
            return Reply.Empty(304);

        return Reply.Bytes(File.ReadAllBytes(newest.File)).With("X-Elsa-Version", newest.Version!.ToString());
    }

    private static Version? ParseVersion(string? text)
        => Version.TryParse(text?.Trim().TrimStart('v', 'V'), out var version) ? version : null;
}
