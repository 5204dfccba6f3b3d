using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// Stores the Box access token, refresh token and expiry, and the Box pane's RFC id and file id,
/// as one binary value under HKCU (the key BoxCredentialsStorage uses), encrypted for the current
/// Windows user.
/// </summary>
public class BoxTokenStorage {
	const string TOKENS_VALUE_NAME = "Tokens";
	private readonly string _registryKeyPath;

	public BoxTokenStorage() : this("Software\\Welrero\\Elsa\\Box") { }

	public BoxTokenStorage(string registryKeyPath) {
		_registryKeyPath = registryKeyPath;
	}

	private ILogger Logger => Logging.ElsaLogger.Instance.CreateLogger(nameof(BoxTokenStorage));

	/// <summary>
	/// The tokens as stored; every member is null when nothing is stored.
	/// </summary>
	public sealed class StoredTokens {
		public string? AccessToken { get; set; }
		public string? RefreshToken { get; set; }
		public DateTimeOffset? ExpiresAt { get; set; }
		public string? RfcId { get; set; }
		public string? FileId { get; set; }
	}

	/// <summary>
	/// Replaces the access token and the expiry (null clears it). A null or empty refresh token
	/// keeps the one already stored, so saving a refreshed access token does not lose it.
	/// </summary>
	public void SaveTokens(string accessToken, string? refreshToken, DateTimeOffset? expiresAt) {
		var tokens = GetStoredTokens();
		tokens.AccessToken = accessToken;
		if(!string.IsNullOrEmpty(refreshToken))
			tokens.RefreshToken = refreshToken;
		tokens.ExpiresAt = expiresAt;
		Write(tokens);
	}

	private void Write(StoredTokens tokens) {
		try {
			var bytes = ProtectedData.Protect(
				Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(tokens)),
				null,
				DataProtectionScope.CurrentUser
			);
			using(var key = Registry.CurrentUser.CreateSubKey(_registryKeyPath)) {
				key?.SetValue(TOKENS_VALUE_NAME, bytes, RegistryValueKind.Binary);
			}
		} catch(Exception ex) {
			Logger?.LogError(ex, "Error saving Box tokens to registry");
		}
	}

	/// <summary>
	/// Reads the stored tokens. A missing, unreadable or foreign value reads as empty tokens.
	/// </summary>
	public StoredTokens GetStoredTokens() {
		try {
			using(var key = Registry.CurrentUser.OpenSubKey(_registryKeyPath)) {
				if(key?.GetValue(TOKENS_VALUE_NAME) is not byte[] protectedBytes)
					return new StoredTokens();
				var json = Encoding.UTF8.GetString(
					ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser)
				);
				return JsonConvert.DeserializeObject<StoredTokens>(json) ?? new StoredTokens();
			}
		} catch(Exception ex) {
			Logger?.LogError(ex, "Error reading Box tokens from registry");
			return new StoredTokens();
		}
	}

	public string? GetAccessToken() => GetStoredTokens().AccessToken;

	public string? GetRefreshToken() => GetStoredTokens().RefreshToken;

	public DateTimeOffset? GetExpiresAt() => GetStoredTokens().ExpiresAt;

	/// <summary>
	/// The RFC id and the Box file id of the document the Box pane works on (from the Box
	/// sign-in state); null when none was given.
	/// </summary>
	public string? GetRfcId() => GetStoredTokens().RfcId;

	public string? GetFileId() => GetStoredTokens().FileId;

	/// <summary>
	/// Stores the RFC id and the file id next to the tokens; a null value keeps the stored one.
	/// </summary>
	public void SaveChannel(string? rfcId, string? fileId) {
		var tokens = GetStoredTokens();
		tokens.RfcId = rfcId ?? tokens.RfcId;
		tokens.FileId = fileId ?? tokens.FileId;
		Write(tokens);
	}

	/// <summary>
	/// Removes the stored tokens, so the next sign-in starts from nothing.
	/// </summary>
	public void ClearTokens() {
		try {
			using(var key = Registry.CurrentUser.OpenSubKey(_registryKeyPath, true)) {
				key?.DeleteValue(TOKENS_VALUE_NAME, false);
			}
		} catch(Exception ex) {
			Logger?.LogError(ex, "Error clearing Box tokens from registry");
		}
	}
}
