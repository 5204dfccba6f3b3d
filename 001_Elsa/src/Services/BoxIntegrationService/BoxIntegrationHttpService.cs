/*
 * Adapts Box storage operations for the plugin by forwarding nearly all of them to the Elsa server
 * service, turning any exception into a logged error and a null, empty list or failed result.
 * Token handling is done here instead: the class builds GET requests to the server's Box token
 * endpoint, carrying the refresh token or sign-in code plus client credentials, expiry and server
 * uid as custom headers. A successful refresh saves the new access token to the token storage and
 * to ElsaPlugin.Instance, and GetAccessTokenAsync then reads it back from there. Private readers
 * turn server responses into file details, folder info or operation results, logging status and
 * body on failure.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Elsa.Services.ElsaServer;

namespace Elsa.Services.BoxIntegrationService
{
	/// <summary>
	/// Unified Box integration service.
	/// Talks to Elsa server endpoints (token & list items)
	/// </summary>
	public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
	{
		/// <summary>
		/// Custom header names for the token requests. BuildTokenHeaders emits the first four only
		/// when a value is present, and ExchangeCodeAsync adds the code header itself.
		/// </summary>
		const string HeaderRefreshToken = "X-Box-Refresh-Token";
		const string HeaderExpiresAt = "X-Box-Token-Expires-At";
		const string HeaderClientId = "X-Box-Client-Id";
		const string HeaderClientSecret = "X-Box-Client-Secret";
		const string HeaderCode = "X-Box-Code";

		/// <summary>
		/// Source of the Box client id and secret that BuildTokenHeaders attaches to both token
		/// requests.
		/// </summary>
		readonly BoxCredentialsStorage m_Credentials;
		readonly IElsaServerService m_ElsaServer;
		/// <summary>
		/// Holds the refresh token read by GetAccessTokenAsync and receives the tokens saved after
		/// a successful refresh or read from response headers.
		/// </summary>
		readonly BoxTokenStorage m_TokenStorage;
		/// <summary>
		/// Left unset by the constructors and filled on first use by the Logger property.
		/// </summary>
		ILogger? _logger;

		/// <summary>
		/// Builds fresh token and credentials storages. The second overload lets callers pass in
		/// storages of their own.
		/// </summary>
		public BoxIntegrationHttpService(IElsaServerService elsaServerService) : this(elsaServerService, new BoxTokenStorage(), new BoxCredentialsStorage())
		{
		}
		public BoxIntegrationHttpService(IElsaServerService elsaServerService, BoxTokenStorage tokenStorage, BoxCredentialsStorage credentialsStorage)
		{
			m_ElsaServer = elsaServerService;
			m_TokenStorage = tokenStorage;
			m_Credentials = credentialsStorage;
		}
		/// <summary>
		/// Creates the logger through ElsaLogger.Instance on first access, and ??= makes later
		/// reads reuse that same instance.
		/// </summary>
		ILogger Logger => _logger ??= Logging.ElsaLogger.Instance.CreateLogger<BoxIntegrationHttpService>();

		#region BoxIntegrationService
		/// <summary>
		/// Releases resources (none needed now) kept for interface compliance.
		/// </summary>
		public void Dispose()
		{
		}
		/// <summary>
		/// Fetch an access token (and optionally refresh info) from Elsa server using stored credentials & refresh token.
		/// </summary>
		public async Task<BoxAccessTokenResponse?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
		{
			// Reads the stored refresh token. RequestAccessTokenAsync returns false without
			// sending anything when that token is null or empty.
			var storedTokens = m_TokenStorage.GetStoredTokens();
			var result = await RequestAccessTokenAsync(storedTokens.RefreshToken, cancellationToken);
			// The token comes back through ElsaPlugin.Instance.BoxAccessToken, which
			// RequestAccessTokenAsync sets just before returning true, so the response is built
			// from that shared value rather than from the server body. Any failure yields null.
			return result ? new BoxAccessTokenResponse { Status = "SUCCESS", AccessToken = ElsaPlugin.Instance.BoxAccessToken } : null;
		}
		/// <summary>
		/// Exchanges the code of the Box sign-in redirect at the Elsa server's token endpoint, with the
		/// app's client id and secret as Box takes a code. The answer carries the new refresh token;
		/// the caller stores the tokens. Null when the server cannot be reached or refuses the code.
		/// </summary>
		public async Task<BoxAccessTokenResponse?> ExchangeCodeAsync(string code, CancellationToken cancellationToken = default)
		{
			// Uses the same token endpoint as the refresh path, but the code header takes the
			// place of the refresh token. Passing null to BuildTokenHeaders drops only the
			// refresh-token header and keeps expiry, client id, secret and uid.
			var req = new HttpRequestMessage(HttpMethod.Get, Constants.Endpoints.GetBoxTokenUrl(m_ElsaServer.SelectedServer!));
			req.Headers.Add(HeaderCode, code);
			foreach (var (name, value) in BuildTokenHeaders(null))
				req.Headers.Add(name, value);
			try
			{
				// A client is created for each call. The cancellation token reaches only the send,
				// because the body read below takes none.
				var resp = await m_ElsaServer.CreateHttpClient().SendAsync(req, cancellationToken);
				var body = await resp.Content.ReadAsStringAsync();
				// The body is read before the status check so that a failure log can include the
				// server's message.
				if (!resp.IsSuccessStatusCode)
				{
					Logger.LogWarning($"Box code exchange failed: {resp.StatusCode} {body}");
					return null;
				}
				var status = JsonConvert.DeserializeObject<BoxTokenStatusResponse>(body);
				// Unlike the refresh path, Status is not checked for SUCCESS and nothing is stored
				// here; the server's fields are copied through as they are, and a body that
				// deserializes to null gives null.
				return status is null ? null : new BoxAccessTokenResponse { Status = status.Status, AccessToken = status.AccessToken, RefreshToken = status.RefreshToken, ExpiresInSeconds = status.ExpiresIn, Message = status.Message };
			}
			catch (Exception ex)
			{
				// Network errors, cancellation and malformed JSON all end up here and become null.
				Logger.LogError(ex, "Failed to exchange the Box sign-in code");
				return null;
			}
		}
		/// <summary>
		/// Get items at Box root (status response format)
		/// </summary>
		public async Task<List<BoxItemEntry>> GetRootItemsAsync(string accessToken, CancellationToken cancellationToken = default)
		{
			// Exceptions are logged and turned into an empty list, so to the caller a failed call
			// looks the same as an empty root.
			try
			{
				return await m_ElsaServer.GetRootItemsAsync(accessToken, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Failed to get root items");
				return [];
			}
		}
		/// <summary>
		/// Same pattern as GetRootItemsAsync, for the given folder id.
		/// </summary>
		public async Task<List<BoxItemEntry>> GetFolderItemsAsync(string accessToken, string folderId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.GetFolderItemsAsync(accessToken, folderId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Failed to get folder items");
				return [];
			}
		}

		#endregion

		#region Private Members
		/// <summary>
		/// Refreshes the access token through the server. It sends the refresh token with the
		/// credentials, requires a SUCCESS status compared without regard to case, then saves the
		/// token and its computed expiry. Returns false for a missing refresh token, a non-success
		/// HTTP status, a non-SUCCESS body or any exception.
		/// </summary>
		async Task<bool> RequestAccessTokenAsync(string? refreshToken, CancellationToken cancellationToken)
		{
			if (string.IsNullOrEmpty(refreshToken))
			{
				Logger.LogError("No stored Box refresh token");
				return false;
			}

			var client = m_ElsaServer.CreateHttpClient();

			var req = new HttpRequestMessage(HttpMethod.Get, Constants.Endpoints.GetBoxTokenUrl(m_ElsaServer.SelectedServer!));
			foreach (var (name, value) in BuildTokenHeaders(refreshToken))
			{
				req.Headers.Add(name, value);
			}

			try
			{
				var resp = await client.SendAsync(req, cancellationToken);
				var body = await resp.Content.ReadAsStringAsync();
				if (!resp.IsSuccessStatusCode)
				{
					Logger.LogWarning($"Access token request failed: {resp.StatusCode} {body}");
					return false;
				}

				// A body that deserializes to null is replaced by an "error" status, so the
				// SUCCESS check below rejects it instead of failing on a null reference.
				var status = JsonConvert.DeserializeObject<BoxTokenStatusResponse>(body) ?? new BoxTokenStatusResponse() { AccessToken = string.Empty, Status = "error" };
				if (!string.Equals(status.Status, "SUCCESS", StringComparison.OrdinalIgnoreCase))
				{
					Logger.LogError($"Token retrieval failed: {status.Message}");
					return false;
				}

				var accessToken = status.AccessToken;
				Logger.LogDebug("Token retrieved");

				// The expiry is stored as an absolute time: expires_in_seconds of 3600 read at
				// 12:00:00 UTC becomes 13:00:00 UTC. Without that field the expiry stays null.
				var nowUtc = DateTimeOffset.UtcNow;
				DateTimeOffset? expires = null;
				if (status.ExpiresIn.HasValue)
				{
					expires = nowUtc.AddSeconds(status.ExpiresIn.GetValueOrDefault());
				}

				// Passes an empty string in the refresh-token slot, because this path never reads
				// status.RefreshToken.
				m_TokenStorage.SaveTokens(accessToken, string.Empty, expires);
				// GetAccessTokenAsync reads this field right after the await, so it has to be set
				// before true is returned.
				ElsaPlugin.Instance.BoxAccessToken = accessToken; // update in-memory
				return true;
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Failed to retrieve access token");
				return false;
			}
		}
		/// <summary>
		/// Serializes the payload with null members left out and wraps the UTF-8 bytes as
		/// application/json content.
		/// </summary>
		static ByteArrayContent BuildJsonContent<T>(T payload)
		{
			var json = JsonConvert.SerializeObject(payload, Lib.SharedJsonSerializerSettings.IgnoreNull);
			return new ByteArrayContent(Encoding.UTF8.GetBytes(json)) { Headers = { ContentType = new MediaTypeHeaderValue("application/json") } };
		}

		/// <summary>
		/// Turns a server response into a BoxFileDetail. A null response, a non-success status, a
		/// body that deserializes to null, or a deserialization exception each give null; the
		/// status failure and the exception are logged.
		/// </summary>
		async Task<BoxFileDetail?> ReadFileDetailAsync(HttpResponseMessage? response, string operation)
		{
			if (response is null) return null;
			var body = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode)
			{
				Logger.LogError($"{operation} failed: {response.StatusCode} {body}");
				return null;
			}
			try
			{
				var detail = JsonConvert.DeserializeObject<ItemDetail>(body);
				if (detail is null) return null;
				return MapFileDetail(detail);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, $"{operation} deserialize failed");
				return null;
			}
		}
		/// <summary>
		/// Follows the same null rules as ReadFileDetailAsync but keeps only four fields. ParentId
		/// is null whenever detail.Parent is null.
		/// </summary>
		async Task<BoxFolderInfo?> ReadFolderInfoAsync(HttpResponseMessage? response, string operation)
		{
			if (response is null) return null;
			var body = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode)
			{
				Logger.LogError($"{operation} failed: {response.StatusCode} {body}");
				return null;
			}
			try
			{
				var detail = JsonConvert.DeserializeObject<ItemDetail>(body);
				if (detail is null) return null;
				return new BoxFolderInfo
				{
					Id = detail.Id,
					Name = detail.Name,
					ParentId = detail.Parent?.Id,
					ModifiedAt = detail.ModifiedAt
				};
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, $"{operation} deserialize failed");
				return null;
			}
		}
		/// <summary>
		/// Any 2xx response gives Success true without reading the content. A failure returns the
		/// raw body as ErrorMessage, and a null response gets the fixed message "No response".
		/// </summary>
		async Task<BoxOperationResult> ReadOperationResultAsync(HttpResponseMessage? response, string operation)
		{
			if (response is null)
				return new() { Success = false, ErrorMessage = "No response" };


			if (response.IsSuccessStatusCode)
				return new() { Success = true };

			var body = await response.Content.ReadAsStringAsync();

			Logger.LogError($"{operation} failed: {response.StatusCode} {body}");
			return new BoxOperationResult { Success = false, ErrorMessage = body };
		}
		/// <summary>
		/// Saves tokens only when BoxRefreshedTokenHeaders.TryRead finds them on the response;
		/// otherwise the storage is left as it was.
		/// </summary>
		void StoreTokensFromResponse(HttpResponseMessage response)
		{
			if (!BoxRefreshedTokenHeaders.TryRead(response, out var accessToken, out var refreshToken, out var expiresAt))
				return;

			Logger?.LogInformation("Box tokens updated from response headers");
			m_TokenStorage.SaveTokens(accessToken, refreshToken, expiresAt);
		}
		#endregion

		#region Upload & Version & Download Methods

		/// <summary>
		/// Forwards to the server service. This wrapper and the ones after it log any exception and
		/// return null instead of throwing, so callers must treat null as failure.
		/// </summary>
		public async Task<byte[]?> DownloadFileAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.DownloadFileAsync(accessToken, fileId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Download file failed");
				return null;
			}
		}
		/// <summary>
		/// Forwards the folder, name and size for an upload check, without any file content; null
		/// means the call threw.
		/// </summary>
		public async Task<BoxPreflightCheckResponse?> PreflightCheckUploadAsync(string accessToken, string folderId, string fileName, long fileSize, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.PreflightCheckUploadAsync(accessToken, folderId, fileName, fileSize, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Preflight check upload failed");
				return null;
			}
		}
		public async Task<BoxUploadResponse?> UploadFileAsync(string accessToken, string folderId, string fileName, byte[] content, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.UploadFileAsync(accessToken, folderId, fileName, content, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Upload file failed");
				return null;
			}
		}
		/// <summary>
		/// The same check, keyed by an existing file id instead of a folder and a name.
		/// </summary>
		public async Task<BoxPreflightCheckResponse?> PreflightCheckUploadVersionAsync(string accessToken, string fileId, long fileSize, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.PreflightCheckUploadVersionAsync(accessToken, fileId, fileSize, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Preflight check upload version failed");
				return null;
			}
		}
		public async Task<BoxUploadResponse?> UploadFileVersionAsync(string accessToken, string fileId, string fileName, byte[] content, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.UploadFileVersionAsync(accessToken, fileId, fileName, content, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Upload file version failed");
				return null;
			}
		}

		/// <summary>
		/// limit and offset stay null when not given and are passed through unchanged.
		/// </summary>
		public async Task<BoxSearchResponse?> SearchItemsAsync(string accessToken, string query, int? limit = null, int? offset = null, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.SearchItemsAsync(accessToken, query, limit, offset, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Search items failed");
				return null;
			}
		}

		public async Task<List<BoxFileVersionEntry>?> GetFileVersionsAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.GetFileVersionsAsync(accessToken, fileId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Get file versions failed");
				return null;
			}
		}

		public async Task<byte[]?> DownloadFileVersionAsync(string accessToken, string fileId, string versionId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.DownloadFileVersionAsync(accessToken, fileId, versionId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Download file version failed");
				return null;
			}
		}

		public async Task<BoxFileDetail?> GetFileInfoAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.GetFileInfoAsync(accessToken, fileId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Get file info failed");
				return null;
			}
		}

		/// <summary>
		/// The server call returns a bool. False maps to a failed result with no ErrorMessage,
		/// while an exception fills ErrorMessage with the exception's message.
		/// </summary>
		public async Task<BoxOperationResult> DeleteFileAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.DeleteFileAsync(accessToken, fileId, cancellationToken) ? new BoxOperationResult { Success = true } : new BoxOperationResult { Success = false };
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Delete file failed");
				return new BoxOperationResult { Success = false, ErrorMessage = ex.Message };
			}
		}

		#endregion

		#region Metadata Operations (File Update/Lock/Shared Link)

		/// <summary>
		/// newName and newParentId are nullable and are forwarded as given.
		/// </summary>
		public async Task<BoxFileDetail?> UpdateFileAsync(string accessToken, string fileId, string? newName, string? newParentId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.UpdateFileAsync(accessToken, fileId, newName, newParentId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Update file failed");
				return null;
			}
		}
		/// <summary>
		/// expiresAt and isDownloadPrevented are optional and are forwarded as given.
		/// </summary>
		public async Task<BoxFileDetail?> LockFileAsync(string accessToken, string fileId, DateTimeOffset? expiresAt, bool? isDownloadPrevented, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.LockFileAsync(accessToken, fileId, expiresAt, isDownloadPrevented, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Lock file failed");
				return null;
			}
		}
		public async Task<BoxFileDetail?> UnlockFileAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.UnlockFileAsync(accessToken, fileId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Unlock file failed");
				return null;
			}
		}
		/// <summary>
		/// Every link setting is nullable and is forwarded unchanged; RemoveSharedLinkAsync is the
		/// separate call for clearing the link.
		/// </summary>
		public async Task<BoxFileDetail?> SetSharedLinkAsync(string accessToken, string fileId, string? access, DateTimeOffset? unsharedAt, string? password, bool? canDownload, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.SetSharedLinkAsync(accessToken, fileId, access, unsharedAt, password, canDownload, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Set shared link failed");
				return null;
			}
		}
		public async Task<BoxFileDetail?> RemoveSharedLinkAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.RemoveSharedLinkAsync(accessToken, fileId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Remove shared link failed");
				return null;
			}
		}
		#endregion

		#region Folder Operations


		/// <summary>
		/// parentId may be null and is forwarded as it is.
		/// </summary>
		public async Task<BoxFolderInfo?> CreateFolderAsync(string accessToken, string name, string? parentId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.CreateFolderAsync(accessToken, name, parentId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Create folder failed");
				return null;
			}
		}
		/// <summary>
		/// recursive is passed through, and the result is mapped the same way as in
		/// DeleteFileAsync.
		/// </summary>
		public async Task<BoxOperationResult> DeleteFolderAsync(string accessToken, string folderId, bool recursive, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.DeleteFolderAsync(accessToken, folderId, recursive, cancellationToken) ? new BoxOperationResult { Success = true } : new BoxOperationResult { Success = false };
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Delete folder failed");
				return new BoxOperationResult { Success = false, ErrorMessage = ex.Message };
			}
		}
		public async Task<BoxFolderInfo?> UpdateFolderAsync(string accessToken, string folderId, string? newName, string? newParentId, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.UpdateFolderAsync(accessToken, folderId, newName, newParentId, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Update folder failed");
				return null;
			}
		}

		#endregion

		#region User info

		/// <summary>
		/// Returns null when the server call throws.
		/// </summary>
		public async Task<BoxUserInfo?> GetCurrentUserAsync(string accessToken, CancellationToken cancellationToken = default)
		{
			try
			{
				return await m_ElsaServer.GetCurrentUserAsync(accessToken, cancellationToken);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Get current user failed");
				return null;
			}
		}

		#endregion

		#region Helper structures

		/// <summary>
		/// Yields each header only when its value exists. The refresh token, client id and client
		/// secret must be non-empty, and the selected server's Uid goes out as X-Cog-Uid only when
		/// it is not null. The expiry comes from ElsaPlugin.Instance as Unix seconds, so a time 100
		/// seconds after the epoch is sent as "100". Because this is an iterator, the values are
		/// read while the caller enumerates, not when the method is called.
		/// </summary>
		IEnumerable<(string name, string value)> BuildTokenHeaders(string? refreshToken)
		{
			if (refreshToken is { Length: > 0 })
				yield return (HeaderRefreshToken, refreshToken);
			if (ElsaPlugin.Instance.BoxTokenExpiresAt is { } exp)
				yield return (HeaderExpiresAt, exp.ToUnixTimeSeconds().ToString());
			if (m_Credentials.GetClientId() is { Length: > 0 } clientId)
				yield return (HeaderClientId, clientId);
			if (m_Credentials.GetClientSecret() is { Length: > 0 } clientSecret)
				yield return (HeaderClientSecret, clientSecret);
			var uid = m_ElsaServer.SelectedServer?.Uid;
			if (uid is not null)
				yield return ("X-Cog-Uid", uid);
		}

		/// <summary>
		/// Sha1 takes detail.FileVersion?.Sha1 first and falls back to detail.Sha1. ModifiedBy, Lock
		/// and SharedLink stay null when their source member is null, instead of being filled with
		/// empty objects.
		/// </summary>
		static BoxFileDetail MapFileDetail(ItemDetail detail) => new() { Type = detail.Type, Id = detail.Id, Name = detail.Name, Size = detail.Size, Sha1 = detail.FileVersion?.Sha1 ?? detail.Sha1, ModifiedAt = detail.ModifiedAt, ModifiedBy = detail.ModifiedBy is null ? null : new BoxUserSummary { Id = detail.ModifiedBy.Id, Name = detail.ModifiedBy.Name, Login = detail.ModifiedBy.Login }, ParentId = detail.Parent?.Id, Lock = detail.Lock is null ? null : new BoxLockInfo { CreatedById = detail.Lock.CreatedBy?.Id, CreatedByName = detail.Lock.CreatedBy?.Name, CreatedAt = detail.Lock.CreatedAt, ExpiredAt = detail.Lock.ExpiredAt, IsDownloadPrevented = detail.Lock.IsDownloadPrevented }, SharedLink = detail.SharedLink is null ? null : new BoxSharedLinkInfo { Url = detail.SharedLink.Url, Access = detail.SharedLink.Access, DownloadUrl = detail.SharedLink.DownloadUrl, UnsharedAt = detail.SharedLink.UnsharedAt, CanDownload = detail.SharedLink.Permissions?.CanDownload } };
		#endregion
		#region Original Helper structures
		/// <summary>
		/// Shape of the token endpoint's JSON. expires_in_seconds is relative, and
		/// RequestAccessTokenAsync turns it into an absolute time.
		/// </summary>
		private class BoxTokenStatusResponse
		{
			[JsonProperty("status")]
			public string Status { get; set; } = string.Empty;

			[JsonProperty("access_token")]
			public string AccessToken { get; set; } = string.Empty;

			[JsonProperty("refresh_token")]
			public string? RefreshToken { get; set; }

			[JsonProperty("expires_in_seconds")]
			public long? ExpiresIn { get; set; }

			[JsonProperty("message")]
			public string? Message { get; set; }
		}

		/// <summary>
		/// Status wrapper for item lists, with each entry deserialized into ItemEntry.
		/// </summary>
		private class BoxItemsStatusResponse
		{
			[JsonProperty("status")]
			public string Status { get; set; } = string.Empty;
			[JsonProperty("items")]
			public List<ItemEntry>? Items { get; set; }
			[JsonProperty("message")]
			public string? Message { get; set; }
		}

		private partial class ItemEntry
		{
			/// <summary>
			/// Maps the JSON "type" and "id" onto the backing fields type and id.
			/// </summary>
			[JsonProperty("type")]
			public string Type { get => type; set => type = value; }
			[JsonProperty("id")]
			public string Id { get => id; set => id = value; }
		}

		#endregion
	}
}
