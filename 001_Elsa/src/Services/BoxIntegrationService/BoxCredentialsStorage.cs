/*
 * Keeps a Box client id and client secret per Windows user under a registry path in HKCU. Each
 * value is encrypted with ProtectedData in CurrentUser scope and stored as a binary value, so only
 * the same Windows user can decrypt it. Reading reverses these steps: open the key, read the
 * bytes, Unprotect, then decode as UTF-8. A missing key, a missing value or any exception yields
 * null. Save, clear and read failures are logged and never rethrown. HasCredentials is true only
 * when both values decrypt to non-empty strings.
 */
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Elsa.Services.BoxIntegrationService;

public class BoxCredentialsStorage {
	const string REGISTRY_KEY_PATH = @"Software\Welrero\Elsa\Box";
	const string CLIENT_ID_VALUE_NAME = "ClientId";
	const string CLIENT_SECRET_VALUE_NAME = "ClientSecret";
	private readonly string _registryKeyPath;

	/// <summary>
	/// The parameterless constructor uses the fixed default path. The other constructor lets
	/// callers point at a different key.
	/// </summary>
	public BoxCredentialsStorage() : this(REGISTRY_KEY_PATH) { }

	public BoxCredentialsStorage(string registryKeyPath) {
		_registryKeyPath = registryKeyPath;
	}

	/// <summary>
	/// A new logger is created on every access.
	/// </summary>
	private Microsoft.Extensions.Logging.ILogger Logger =>
		Logging.ElsaLogger.Instance.CreateLogger(nameof(BoxCredentialsStorage));

	/// <summary>
	/// Saves Box.com credentials to the Windows registry with protected data storage.
	/// </summary>
	public void SaveCredentials(string clientId, string clientSecret) {
		try {
			// Both values are encrypted before the registry is touched. A null argument makes
			// GetBytes throw, which is caught and logged, so nothing is written.
			var clientIdBytes = ProtectedData.Protect(
				Encoding.UTF8.GetBytes(clientId),
				null,
				DataProtectionScope.CurrentUser
			);
			var clientSecretBytes = ProtectedData.Protect(
				Encoding.UTF8.GetBytes(clientSecret),
				null,
				DataProtectionScope.CurrentUser
			);

			// CreateSubKey opens the key or creates it, and SetValue overwrites any values already
			// stored there.
			using(var key = Registry.CurrentUser.CreateSubKey(_registryKeyPath)) {
				if(key != null) {
					key.SetValue(
						CLIENT_ID_VALUE_NAME,
						clientIdBytes,
						RegistryValueKind.Binary
					);
					key.SetValue(
						CLIENT_SECRET_VALUE_NAME,
						clientSecretBytes,
						RegistryValueKind.Binary
					);
				}

				Logger?.LogInformation(
					"Box.com credentials saved successfully to registry"
				);
			}
		} catch(Exception ex) {
			Logger?.LogError(ex, "Error saving Box.com credentials to registry");
		}
	}

	/// <summary>
	/// Retrieves the Box.com Client ID from the registry, decrypting it.
	/// </summary>
	[CanBeNull]
	public string GetClientId() => GetCredentialValue(CLIENT_ID_VALUE_NAME);

	/// <summary>
	/// Retrieves the Box.com Client Secret from the registry, decrypting it.
	/// </summary>
	[CanBeNull]
	public string GetClientSecret() => GetCredentialValue(CLIENT_SECRET_VALUE_NAME);

	/// <summary>
	/// Checks if Box.com credentials are stored and available.
	/// </summary>
	public bool HasCredentials() =>
		!string.IsNullOrEmpty(GetClientId()) && !string.IsNullOrEmpty(GetClientSecret());

	/// <summary>
	/// Clears stored Box.com credentials from the registry.
	/// </summary>
	public void ClearCredentials() {
		try {
			// The key is opened writable. DeleteValue with false does not throw when a value is
			// absent, so clearing twice is harmless.
			using(var key = Registry.CurrentUser.OpenSubKey(_registryKeyPath, true)) {
				if(key != null) {
					key.DeleteValue(CLIENT_ID_VALUE_NAME, false);
					key.DeleteValue(CLIENT_SECRET_VALUE_NAME, false);
				}

				Logger?.LogInformation(
					"Box.com credentials cleared successfully from registry"
				);
			}
		} catch(Exception ex) {
			Logger?.LogError(ex, "Error clearing Box.com credentials from registry");
		}
	}

	[CanBeNull]
	private string GetCredentialValue(string valueName) {
		try {
			using(var key = Registry.CurrentUser.OpenSubKey(_registryKeyPath)) {
				if(key == null)
					return null;

				// The as-cast turns a value stored with a non-binary type into null instead of
				// throwing.
				var protectedBytes = key.GetValue(valueName) as byte[];
				if(protectedBytes == null)
					return null;

				// Unprotect throws for data written by another user or for corrupted bytes. That
				// exception lands in the catch, which logs the value name and returns null.
				var unprotectedBytes = ProtectedData.Unprotect(
					protectedBytes,
					null,
					DataProtectionScope.CurrentUser
				);
				return Encoding.UTF8.GetString(unprotectedBytes);
			}
		} catch(Exception ex) {
			Logger?.LogError(
				ex,
				"Error reading {ValueName} from Box.com registry",
				valueName
			);
			return null;
		}
	}
}
