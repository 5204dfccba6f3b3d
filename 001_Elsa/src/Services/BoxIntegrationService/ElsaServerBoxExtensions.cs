using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Services.ElsaServer;
using Calls = Elsa.Services.BoxIntegrationService.BoxIntegrationHttpService.ServerCalls;

namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// The Box module of the Elsa server, as BoxIntegrationHttpService reaches it through
/// IElsaServerService. The requests themselves are in BoxIntegrationHttpService.ServerCalls.
/// </summary>
internal static class ElsaServerBoxExtensions
{
	/// <summary>
	/// One client for the token requests, shared so that sockets are reused.
	/// </summary>
	static readonly HttpClient TokenClient = new HttpClient();

	/// <summary>
	/// An extension block: each member can be called as server.Member(...) on any
	/// IElsaServerService.
	/// </summary>
	extension(IElsaServerService server)
	{
		/// <summary>
		/// The server at IElsaServerService.Endpoint; null while it has no endpoint.
		/// </summary>
		public ElsaServerInfo? SelectedServer => server.Endpoint is { } endpoint ? new ElsaServerInfo(endpoint) : null;

		// Always the same shared instance. Disposing it or changing its defaults would affect
		// every caller.
		public HttpClient CreateHttpClient() => TokenClient;

		// These members forward unchanged to ServerCalls. Waiting, headers and failures are
		// handled there, so an unreachable server or a failing status throws.
		public Task<List<BoxItemEntry>> GetRootItemsAsync(string accessToken, CancellationToken cancellationToken) => Calls.GetRootItemsAsync(server, accessToken, cancellationToken);

		public Task<List<BoxItemEntry>> GetFolderItemsAsync(string accessToken, string folderId, CancellationToken cancellationToken) => Calls.GetFolderItemsAsync(server, accessToken, folderId, cancellationToken);

		public Task<byte[]> DownloadFileAsync(string accessToken, string fileId, CancellationToken cancellationToken) => Calls.DownloadFileAsync(server, accessToken, fileId, cancellationToken);

		// A negative fileSize throws before any request is sent.
		public Task<BoxPreflightCheckResponse> PreflightCheckUploadAsync(string accessToken, string folderId, string fileName, long fileSize, CancellationToken cancellationToken) => Calls.PreflightCheckUploadAsync(server, accessToken, folderId, fileName, fileSize, cancellationToken);

		// The returned status is not checked here either. Callers must inspect it.
		public Task<BoxUploadResponse> UploadFileAsync(string accessToken, string folderId, string fileName, byte[] content, CancellationToken cancellationToken) => Calls.UploadFileAsync(server, accessToken, folderId, fileName, content, cancellationToken);

		public Task<BoxPreflightCheckResponse> PreflightCheckUploadVersionAsync(string accessToken, string fileId, long fileSize, CancellationToken cancellationToken) => Calls.PreflightCheckUploadVersionAsync(server, accessToken, fileId, fileSize, cancellationToken);

		public Task<BoxUploadResponse> UploadFileVersionAsync(string accessToken, string fileId, string fileName, byte[] content, CancellationToken cancellationToken) => Calls.UploadFileVersionAsync(server, accessToken, fileId, fileName, content, cancellationToken);

		public Task<BoxSearchResponse> SearchItemsAsync(string accessToken, string query, int? limit, int? offset, CancellationToken cancellationToken) => Calls.SearchItemsAsync(server, accessToken, query, limit, offset, cancellationToken);

		public Task<List<BoxFileVersionEntry>> GetFileVersionsAsync(string accessToken, string fileId, CancellationToken cancellationToken) => Calls.GetFileVersionsAsync(server, accessToken, fileId, cancellationToken);

		public Task<byte[]> DownloadFileVersionAsync(string accessToken, string fileId, string versionId, CancellationToken cancellationToken) => Calls.DownloadFileVersionAsync(server, accessToken, fileId, versionId, cancellationToken);

		public Task<BoxFileDetail> GetFileInfoAsync(string accessToken, string fileId, CancellationToken cancellationToken) => Calls.GetFileInfoAsync(server, accessToken, fileId, cancellationToken);

		// False reflects only the reply's status. Transport and HTTP failures throw.
		public Task<bool> DeleteFileAsync(string accessToken, string fileId, CancellationToken cancellationToken) => Calls.DeleteFileAsync(server, accessToken, fileId, cancellationToken);

		public Task<BoxFileDetail> UpdateFileAsync(string accessToken, string fileId, string? newName, string? newParentId, CancellationToken cancellationToken) => Calls.UpdateFileAsync(server, accessToken, fileId, newName, newParentId, cancellationToken);

		public Task<BoxFileDetail> LockFileAsync(string accessToken, string fileId, System.DateTimeOffset? expiresAt, bool? isDownloadPrevented, CancellationToken cancellationToken) => Calls.LockFileAsync(server, accessToken, fileId, expiresAt, isDownloadPrevented, cancellationToken);

		public Task<BoxFileDetail> UnlockFileAsync(string accessToken, string fileId, CancellationToken cancellationToken) => Calls.UnlockFileAsync(server, accessToken, fileId, cancellationToken);

		public Task<BoxFileDetail> SetSharedLinkAsync(string accessToken, string fileId, string? access, System.DateTimeOffset? unsharedAt, string? password, bool? canDownload, CancellationToken cancellationToken) => Calls.SetSharedLinkAsync(server, accessToken, fileId, access, unsharedAt, password, canDownload, cancellationToken);

		public Task<BoxFileDetail> RemoveSharedLinkAsync(string accessToken, string fileId, CancellationToken cancellationToken) => Calls.RemoveSharedLinkAsync(server, accessToken, fileId, cancellationToken);

		// A null parentId creates the folder at the root.
		public Task<BoxFolderInfo> CreateFolderAsync(string accessToken, string name, string? parentId, CancellationToken cancellationToken) => Calls.CreateFolderAsync(server, accessToken, name, parentId, cancellationToken);

		// With recursive false, a folder that is not empty is refused.
		public Task<bool> DeleteFolderAsync(string accessToken, string folderId, bool recursive, CancellationToken cancellationToken) => Calls.DeleteFolderAsync(server, accessToken, folderId, recursive, cancellationToken);

		public Task<BoxFolderInfo> UpdateFolderAsync(string accessToken, string folderId, string? newName, string? newParentId, CancellationToken cancellationToken) => Calls.UpdateFolderAsync(server, accessToken, folderId, newName, newParentId, cancellationToken);

		public Task<BoxUserInfo> GetCurrentUserAsync(string accessToken, CancellationToken cancellationToken) => Calls.GetCurrentUserAsync(server, accessToken, cancellationToken);
	}
}
