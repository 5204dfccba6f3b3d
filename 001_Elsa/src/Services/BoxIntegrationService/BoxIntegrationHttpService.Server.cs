#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Constants;
using Elsa.Services.ElsaServer;
using Newtonsoft.Json;

namespace Elsa.Services.BoxIntegrationService;

public partial class BoxIntegrationHttpService
{
	/// <summary>
	/// The Box requests to the Elsa server behind ElsaServerBoxExtensions, written with the wire
	/// types of this class. Each waits up to 60 seconds for the server, sends the access token in
	/// X-Box-Access-Token, and throws when the server is not there, answers a failure status, or
	/// reports a status other than "SUCCESS" where an item is expected. The public members of
	/// BoxIntegrationHttpService catch that and return null (or an empty list).
	/// </summary>
	internal static class ServerCalls
	{
		const string HeaderAccessToken = "X-Box-Access-Token";
		const string StatusSuccess = "SUCCESS";
		/// <summary>
		/// Used both to list the root and as the parent when none is given.
		/// </summary>
		const string RootFolderId = "0";

		internal static async Task<List<BoxItemEntry>> GetFolderItemsAsync(IElsaServerService server, string accessToken, string folderId, CancellationToken cancellationToken)
		{
			// Ids are escaped so that a '/' or '?' in them cannot change the path.
			var reply = await SendAsync<BoxItemsStatusResponse>(server, HttpMethod.Get, $"{Endpoints.BoxFolders}/{Escape(folderId)}/items", accessToken, null, cancellationToken);
			EnsureSuccess(reply.Status, reply.Message);
			// A reply without Items gives an empty list, never null.
			return reply.Items?.Select(ToItemEntry).ToList() ?? [];
		}

		internal static Task<List<BoxItemEntry>> GetRootItemsAsync(IElsaServerService server, string accessToken, CancellationToken cancellationToken)
			=> GetFolderItemsAsync(server, accessToken, RootFolderId, cancellationToken);

		internal static Task<byte[]> DownloadFileAsync(IElsaServerService server, string accessToken, string fileId, CancellationToken cancellationToken)
			=> DownloadAsync(server, $"{Endpoints.BoxFiles}/{Escape(fileId)}/content", accessToken, cancellationToken);

		internal static Task<byte[]> DownloadFileVersionAsync(IElsaServerService server, string accessToken, string fileId, string versionId, CancellationToken cancellationToken)
			=> DownloadAsync(server, $"{Endpoints.BoxFiles}/{Escape(fileId)}/versions/{Escape(versionId)}/content", accessToken, cancellationToken);

		/// <summary>
		/// A name conflict is an answer, not a failure: Status "CONFLICT" comes back with the
		/// existing file in Conflict.
		/// </summary>
		internal static async Task<BoxPreflightCheckResponse> PreflightCheckUploadAsync(IElsaServerService server, string accessToken, string folderId, string fileName, long fileSize, CancellationToken cancellationToken)
		{
			// A negative size throws here, before any request goes out.
			var request = new UploadRequest { FolderId = folderId, FileName = fileName, FileSize = ToUnsigned(fileSize) };
			var reply = await SendAsync<UploadResponse>(server, HttpMethod.Post, Endpoints.BoxFilesContent + "/preflight", accessToken, request, cancellationToken);
			return ToPreflight(reply);
		}

		internal static async Task<BoxPreflightCheckResponse> PreflightCheckUploadVersionAsync(IElsaServerService server, string accessToken, string fileId, long fileSize, CancellationToken cancellationToken)
		{
			var request = new FileSizeRequest { FileSize = ToUnsigned(fileSize) };
			var reply = await SendAsync<UploadResponse>(server, HttpMethod.Post, $"{Endpoints.BoxFiles}/{Escape(fileId)}/content/preflight", accessToken, request, cancellationToken);
			return ToPreflight(reply);
		}

		/// <summary>
		/// The content travels as Base64 text inside the JSON body.
		/// </summary>
		internal static async Task<BoxUploadResponse> UploadFileAsync(IElsaServerService server, string accessToken, string folderId, string fileName, byte[] content, CancellationToken cancellationToken)
		{
			var request = new CreateFileRequest { FolderId = folderId, FileName = fileName, Content = Convert.ToBase64String(content) };
			var reply = await SendAsync<FileResponse>(server, HttpMethod.Post, Endpoints.BoxFilesContent, accessToken, request, cancellationToken);
			// The status is handed back unchecked. A non-success status does not throw, so callers
			// must inspect it.
			return new BoxUploadResponse { Status = reply.Status, Message = reply.Message, FileId = reply.FileId };
		}

		internal static async Task<BoxUploadResponse> UploadFileVersionAsync(IElsaServerService server, string accessToken, string fileId, string fileName, byte[] content, CancellationToken cancellationToken)
		{
			var request = new UpdateFileRequest { FileName = fileName, Content = Convert.ToBase64String(content) };
			var reply = await SendAsync<FileResponse>(server, HttpMethod.Post, $"{Endpoints.BoxFiles}/{Escape(fileId)}/content", accessToken, request, cancellationToken);
			return new BoxUploadResponse { Status = reply.Status, Message = reply.Message, FileId = reply.FileId };
		}

		internal static async Task<BoxSearchResponse> SearchItemsAsync(IElsaServerService server, string accessToken, string query, int? limit, int? offset, CancellationToken cancellationToken)
		{
			// A null limit or offset stays null. A negative one throws. A non-negative int always
			// fits in uint.
			var request = new SearchRequest { Query = query, Limit = limit is { } lim ? (uint)ToUnsigned(lim) : null, Offset = offset is { } off ? (uint)ToUnsigned(off) : null };
			var reply = await SendAsync<SearchResponse>(server, HttpMethod.Post, Endpoints.BoxSearch, accessToken, request, cancellationToken);
			return new BoxSearchResponse { Status = reply.Status, Items = reply.Items?.Select(ToItemEntry).ToList() ?? [], TotalCount = reply.TotalCount, Message = reply.Message };
		}

		internal static async Task<List<BoxFileVersionEntry>> GetFileVersionsAsync(IElsaServerService server, string accessToken, string fileId, CancellationToken cancellationToken)
		{
			var reply = await SendAsync<VersionsResponse>(server, HttpMethod.Get, $"{Endpoints.BoxFiles}/{Escape(fileId)}/versions", accessToken, null, cancellationToken);
			EnsureSuccess(reply.Status, reply.Message);
			// A version without ModifiedBy gets a null name.
			return reply.Versions?.Select(v => new BoxFileVersionEntry { Id = v.Id, VersionNumber = v.VersionNumber, FileName = v.Name, Size = v.Size, ModifiedAt = v.ModifiedAt, ModifiedBy = v.ModifiedBy?.Name }).ToList() ?? [];
		}

		internal static async Task<BoxFileDetail> GetFileInfoAsync(IElsaServerService server, string accessToken, string fileId, CancellationToken cancellationToken)
			=> MapFileDetail(await ItemAsync(server, HttpMethod.Get, FilePath(fileId), accessToken, null, cancellationToken));

		internal static async Task<BoxFileDetail> UpdateFileAsync(IElsaServerService server, string accessToken, string fileId, string? newName, string? newParentId, CancellationToken cancellationToken)
			=> MapFileDetail(await ItemAsync(server, HttpMethod.Put, FilePath(fileId), accessToken, new UpdateItemRequest { Name = newName, ParentId = newParentId }, cancellationToken));

		internal static async Task<BoxFileDetail> LockFileAsync(IElsaServerService server, string accessToken, string fileId, DateTimeOffset? expiresAt, bool? isDownloadPrevented, CancellationToken cancellationToken)
			=> MapFileDetail(await ItemAsync(server, HttpMethod.Put, FilePath(fileId) + "/lock", accessToken, new LinkSettingsRequest { ExpiresAt = ToWireTime(expiresAt), IsDownloadPrevented = isDownloadPrevented }, cancellationToken));

		internal static async Task<BoxFileDetail> UnlockFileAsync(IElsaServerService server, string accessToken, string fileId, CancellationToken cancellationToken)
			=> MapFileDetail(await ItemAsync(server, HttpMethod.Delete, FilePath(fileId) + "/lock", accessToken, null, cancellationToken));

		internal static async Task<BoxFileDetail> SetSharedLinkAsync(IElsaServerService server, string accessToken, string fileId, string? access, DateTimeOffset? unsharedAt, string? password, bool? canDownload, CancellationToken cancellationToken)
			=> MapFileDetail(await ItemAsync(server, HttpMethod.Put, FilePath(fileId) + "/shared_link", accessToken, new SharedLinkRequest { Access = access, UnsharedAt = ToWireTime(unsharedAt), Password = password, CanDownload = canDownload }, cancellationToken));

		internal static async Task<BoxFileDetail> RemoveSharedLinkAsync(IElsaServerService server, string accessToken, string fileId, CancellationToken cancellationToken)
			=> MapFileDetail(await ItemAsync(server, HttpMethod.Delete, FilePath(fileId) + "/shared_link", accessToken, null, cancellationToken));

		internal static async Task<bool> DeleteFileAsync(IElsaServerService server, string accessToken, string fileId, CancellationToken cancellationToken)
		{
			var reply = await SendAsync<StatusResponse>(server, HttpMethod.Delete, FilePath(fileId), accessToken, null, cancellationToken);
			// A non-success status gives false. A failing HTTP status still throws in CallAsync.
			return IsSuccess(reply.Status);
		}

		/// <summary>
		/// A null parent creates the folder at the root.
		/// </summary>
		internal static async Task<BoxFolderInfo> CreateFolderAsync(IElsaServerService server, string accessToken, string name, string? parentId, CancellationToken cancellationToken)
			=> ToFolderInfo(await ItemAsync(server, HttpMethod.Post, Endpoints.BoxFolders, accessToken, new CreateFolderRequest { Name = name, ParentId = parentId ?? RootFolderId }, cancellationToken));

		internal static async Task<BoxFolderInfo> UpdateFolderAsync(IElsaServerService server, string accessToken, string folderId, string? newName, string? newParentId, CancellationToken cancellationToken)
			=> ToFolderInfo(await ItemAsync(server, HttpMethod.Put, $"{Endpoints.BoxFolders}/{Escape(folderId)}", accessToken, new UpdateItemRequest { Name = newName, ParentId = newParentId }, cancellationToken));

		/// <summary>
		/// Without recursive, the server refuses to delete a folder that is not empty.
		/// </summary>
		internal static async Task<bool> DeleteFolderAsync(IElsaServerService server, string accessToken, string folderId, bool recursive, CancellationToken cancellationToken)
		{
			// Written out in lower case, because bool.ToString would give "True".
			var path = $"{Endpoints.BoxFolders}/{Escape(folderId)}?recursive={(recursive ? "true" : "false")}";
			var reply = await SendAsync<StatusResponse>(server, HttpMethod.Delete, path, accessToken, null, cancellationToken);
			return IsSuccess(reply.Status);
		}

		internal static async Task<BoxUserInfo> GetCurrentUserAsync(IElsaServerService server, string accessToken, CancellationToken cancellationToken)
		{
			var reply = await SendAsync<UserResponse>(server, HttpMethod.Get, Endpoints.BoxCurrentUser, accessToken, null, cancellationToken);
			EnsureSuccess(reply.Status, reply.Message);
			// A success status without a user still throws.
			var user = reply.User ?? throw new HttpRequestException("The Elsa server sent no Box user");
			return new BoxUserInfo { Id = user.Id, Name = user.Name, Login = user.Login, AvatarUrl = user.AvatarUrl };
		}

		static string Escape(string id) => Uri.EscapeDataString(id);

		static string FilePath(string fileId) => $"{Endpoints.BoxFiles}/{Escape(fileId)}";

		/// <summary>
		/// Compared case-insensitively. A null status is never a success.
		/// </summary>
		static bool IsSuccess(string? status) => string.Equals(status, StatusSuccess, StringComparison.OrdinalIgnoreCase);

		static void EnsureSuccess(string? status, string? message)
		{
			if (!IsSuccess(status))
				throw new HttpRequestException($"The Elsa server answered {status}: {message}");
		}

		/// <summary>
		/// Sizes and paging values go out unsigned; a negative value is refused here rather than
		/// wrapped round by the cast.
		/// </summary>
		static ulong ToUnsigned(long value)
			=> value >= 0 ? (ulong)value : throw new ArgumentOutOfRangeException(nameof(value), value, "must not be negative");

		/// <summary>
		/// UTC with whole seconds, e.g. 2024-05-01T09:30:00Z.
		/// </summary>
		static string? ToWireTime(DateTimeOffset? time)
			=> time?.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

		static BoxItemEntry ToItemEntry(ItemEntry item) => new() { Type = item.Type, Id = item.Id, Name = item.Name };

		static BoxFolderInfo ToFolderInfo(ItemDetail detail) => new() { Id = detail.Id, Name = detail.Name, ParentId = detail.Parent?.Id, ModifiedAt = detail.ModifiedAt };

		/// <summary>
		/// Conflict stays null when the reply has none.
		/// </summary>
		static BoxPreflightCheckResponse ToPreflight(UploadResponse reply) => new()
		{
			Status = reply.Status,
			Message = reply.Message,
			Conflict = reply.Conflict is null ? null : new BoxConflictInfo { ExistingFileId = reply.Conflict.ExistingFileId, Sha1 = reply.Conflict.Sha1, ErrorCode = reply.Conflict.ErrorCode }
		};

		static async Task<ItemDetail> ItemAsync(IElsaServerService server, HttpMethod method, string path, string accessToken, object? body, CancellationToken cancellationToken)
		{
			var reply = await SendAsync<ItemResponse>(server, method, path, accessToken, body, cancellationToken);
			EnsureSuccess(reply.Status, reply.Message);
			// A success status with no entry still throws.
			return reply.Entry ?? throw new HttpRequestException($"The Elsa server sent no item for {path}");
		}

		static async Task<T> SendAsync<T>(IElsaServerService server, HttpMethod method, string path, string accessToken, object? body, CancellationToken cancellationToken)
		{
			using var response = await CallAsync(server, method, path, accessToken, body, cancellationToken);
			// The body is decoded as UTF-8 whatever charset the reply declares.
			var json = Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync());
			// Newtonsoft returns null for an empty body or a literal null. Both are turned into an
			// exception.
			return JsonConvert.DeserializeObject<T>(json) ?? throw new HttpRequestException($"The Elsa server sent an empty reply for {path}");
		}

		static async Task<byte[]> DownloadAsync(IElsaServerService server, string path, string accessToken, CancellationToken cancellationToken)
		{
			using var response = await CallAsync(server, HttpMethod.Get, path, accessToken, null, cancellationToken);
			// The bytes are returned as sent, with no status to check.
			return await response.Content.ReadAsByteArrayAsync();
		}

		/// <summary>
		/// Returns only a successful reply; a failure status throws with the status code and the
		/// body the server sent.
		/// </summary>
		static async Task<HttpResponseMessage> CallAsync(IElsaServerService server, HttpMethod method, string path, string accessToken, object? body, CancellationToken cancellationToken)
		{
			// The 60-second wait happens only when the server is not already running, and the
			// token can cancel it.
			if (!server.IsRunning && !await server.WaitUntilRunningAsync(TimeSpan.FromSeconds(60), cancellationToken))
				throw new HttpRequestException("The Elsa server is not running");

			// The request content is disposed once this method returns.
			using var content = body is null ? null : BuildJsonContent(body);
			// Asks for the whole body to be read before the reply comes back.
			var response = await server.CallAsync(path, content, method, [(HeaderAccessToken, accessToken)], HttpCompletionOption.ResponseContentRead, cancellationToken)
				?? throw new HttpRequestException($"No reply from the Elsa server for {method} {path}");
			// On success the caller owns the response and must dispose it.
			if (response.IsSuccessStatusCode)
				return response;

			// A failure response is disposed here, after its body has been copied into the
			// exception message.
			using (response)
			{
				var text = Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync());
				throw new HttpRequestException($"{method} {path} failed: {(int)response.StatusCode} {text}");
			}
		}
	}
}
