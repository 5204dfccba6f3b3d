using System;
using Elsa.Services.BoxIntegrationService;

namespace Elsa.Constants;

/// <summary>
/// Paths of the Box module of the local Elsa server, relative to its base address. Item ids are
/// escaped before they are put into a path.
/// </summary>
public static class Endpoints
{
    /// <summary>
    /// GET with the X-Box-* token headers; answers status, access_token, refresh_token,
    /// expires_in_seconds and message.
    /// </summary>
    public const string BoxToken = "/api/box/token";

    /// <summary>
    /// POST creates a folder; {id}/items lists one, PUT and DELETE {id} rename, move or remove it.
    /// </summary>
    public const string BoxFolders = "/api/box/folders";

    /// <summary>
    /// {id} for metadata (GET, PUT, DELETE), {id}/content, {id}/versions, {id}/lock and
    /// {id}/shared_link below it.
    /// </summary>
    public const string BoxFiles = "/api/box/files";

    /// <summary>
    /// POST a new file (content as Base64); its preflight check is POSTed to BoxFilesContent +
    /// "/preflight".
    /// </summary>
    public const string BoxFilesContent = "/api/box/files/content";

    public const string BoxSearch = "/api/box/search";

    public const string BoxCurrentUser = "/api/box/users/me";

    /// <summary>
    /// The token URL on the given server.
    /// </summary>
    public static Uri GetBoxTokenUrl(ElsaServerInfo server) => new Uri(server.BaseAddress, BoxToken);
}
