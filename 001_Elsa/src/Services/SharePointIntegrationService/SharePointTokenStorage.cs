/*
 * Stores an access token, an optional refresh token and an expiry for the current Windows user in
 * one file under the roaming application data folder. The file is encrypted with DPAPI in
 * CurrentUser scope, with extra entropy derived from the user SID and machine GUID. Each token
 * read, save and clear runs under a named system mutex with a 5-second timeout, so separate
 * processes do not interleave access to the file. A file that fails to decrypt or parse is deleted
 * and treated as absent.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Elsa.Services.SharePointIntegrationService
{
    /// <summary>
    /// SharePoint アップロード用のトークンを保存する。
    /// トークンは DPAPI（現在のユーザー）で暗号化してファイルに保存する。
    /// </summary>
    public class SharePointTokenStorage
    {
        public string FilePath { get; }

        private SharePointTokenStorage(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// Creates the folder if needed and picks a different file name in dev mode, so dev and
        /// normal runs keep separate tokens.
        /// </summary>
        public static SharePointTokenStorage CreateForCurrentUser()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElsaHlink");
            Directory.CreateDirectory(folder);
            var fileName = Elsa.Configuration.FeatureConfiguration.IsDevMode ? "sharepoint-upload-token.dev.bin" : "sharepoint-upload-token.bin";
            return new SharePointTokenStorage(Path.Combine(folder, fileName));
        }

        /// <summary>
        /// Performs a read-modify-write under a single mutex hold. A null refreshToken keeps the
        /// stored one, while a null expiresAt clears the stored expiry. Throws TimeoutException if
        /// the lock is not free within 5 seconds.
        /// </summary>
        public void SaveTokens(string accessToken, string? refreshToken, DateTimeOffset? expiresAt)
        {
            if (string.IsNullOrWhiteSpace(accessToken)) throw new ArgumentException("アクセストークンは必須です。", nameof(accessToken));
            bool mutexAcquired = false;
            try
            {
                mutexAcquired = _fileMutex.WaitOne(TimeSpan.FromSeconds(5));
                if (!mutexAcquired) throw new TimeoutException("トークンファイルの排他ロックを取得できません。他アプリが SharePoint 認証を処理中の可能性があります。");
                // Calls Read directly, since this method already holds the mutex.
                var payload = Read() ?? new Payload();
                payload.AccessToken = accessToken;
                if (refreshToken is not null) payload.RefreshToken = refreshToken;
                // Stored as Unix seconds, so sub-second precision is dropped; for example,
                // 12:00:00.900 is read back as 12:00:00.
                payload.ExpiresAt = expiresAt?.ToUnixTimeSeconds();
                var json = JsonConvert.SerializeObject(payload);
                var encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), _entropy, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(FilePath, encrypted);
            }
            finally { if (mutexAcquired) _fileMutex.ReleaseMutex(); }
        }

        /// <summary>
        /// Each getter locks, reads and decrypts the whole file on its own, so values from separate
        /// calls may come from different saves.
        /// </summary>
        public string? GetAccessToken() => ReadLocked()?.AccessToken;
        public string? GetRefreshToken() => ReadLocked()?.RefreshToken;
        public DateTimeOffset? GetExpiresAt() => ReadLocked()?.ExpiresAt is long value ? DateTimeOffset.FromUnixTimeSeconds(value) : null;
        public bool HasAccessToken() => !string.IsNullOrEmpty(ReadLocked()?.AccessToken);

        /// <summary>
        /// Uses the same lock and timeout as SaveTokens; clearing when no file exists does nothing.
        /// </summary>
        public void ClearTokens()
        {
            bool mutexAcquired = false;
            try
            {
                mutexAcquired = _fileMutex.WaitOne(TimeSpan.FromSeconds(5));
                if (!mutexAcquired) throw new TimeoutException("トークンファイルの排他ロックを取得できません。他アプリが SharePoint 認証を処理中の可能性があります。");
                if (File.Exists(FilePath)) File.Delete(FilePath);
            }
            finally { if (mutexAcquired) _fileMutex.ReleaseMutex(); }
        }

        private Payload? ReadLocked()
        {
            bool mutexAcquired = false;
            try
            {
                mutexAcquired = _fileMutex.WaitOne(TimeSpan.FromSeconds(5));
                if (!mutexAcquired) throw new TimeoutException("トークンファイルの排他ロックを取得できません。他アプリが SharePoint 認証を処理中の可能性があります。");
                return Read();
            }
            finally { if (mutexAcquired) _fileMutex.ReleaseMutex(); }
        }

        /// <summary>
        /// The caller must hold the mutex. A missing file yields null.
        /// </summary>
        private Payload? Read()
        {
            if (!File.Exists(FilePath)) return null;
            try
            {
                var encrypted = File.ReadAllBytes(FilePath);
                var plain = ProtectedData.Unprotect(encrypted, _entropy, DataProtectionScope.CurrentUser);
                // A file holding JSON null deserializes to null, which callers treat the same as
                // no file.
                return JsonConvert.DeserializeObject<Payload>(Encoding.UTF8.GetString(plain));
            }
            catch (CryptographicException)
            {
                // ファイルが別の方式で暗号化されていた / 改竄された
                try { File.Delete(FilePath); } catch { /* ignore cleanup errors */ }
                // With the unreadable file deleted, the next save starts from a fresh payload.
                return null;
            }
            catch (JsonException)
            {
                try { File.Delete(FilePath); } catch { /* ignore cleanup errors */ }
                return null;
            }
        }

        // ユーザーの Windows SID とマシン GUID を混ぜて、
        // 端末・ユーザー固有のエントロピーを派生させる。
        private static readonly byte[] _entropy = CreateEntropy();
        /// <summary>
        /// Static and named, so every instance in the process shares it, along with any other
        /// process that opens the same name; it is created without initial ownership.
        /// </summary>
        private static readonly Mutex _fileMutex = new Mutex(false, "Global:ElsaSharePointTokenStorage");

        /// <summary>
        /// Runs once during static initialization. Hashing the seed with SHA-256 gives 32 bytes of
        /// entropy, which must be identical at save and read time; otherwise Unprotect fails and
        /// Read deletes the file.
        /// </summary>
        private static byte[] CreateEntropy()
        {
            var userSid = WindowsIdentity.GetCurrent().User?.Value ?? string.Empty;
            using var machineKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            var machineGuid = machineKey?.GetValue("MachineGuid") as string ?? string.Empty;
            var seed = "ElsaSharePointTokenStorage/v1/" + userSid + machineGuid + "/DPAPI";
            using var sha256 = SHA256.Create();
            return sha256.ComputeHash(Encoding.UTF8.GetBytes(seed));
        }

        /// <summary>
        /// Serialized with its property names as JSON keys; ExpiresAt holds Unix seconds.
        /// </summary>
        private class Payload
        {
            public string? AccessToken { get; set; }
            public string? RefreshToken { get; set; }
            public long? ExpiresAt { get; set; }
        }
    }
}
