using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Elsa.Authentication.Storage
{
    /// <summary>
    /// Keeps the records in one file under the local application-data folder, encrypted with DPAPI for
    /// the current user. Every call reads the file afresh, so instances share what any of them saved.
    /// </summary>
    public sealed class DpapiPasswordStore : IPasswordStore
    {
        private static readonly object s_fileLock = new object();

        private readonly string _filePath;
        private readonly FileIdentityProvider _identityProvider;
        private readonly RenamedDocumentPathProbe _renamedPathProbe;

        public DpapiPasswordStore()
        {
            _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Elsa", "document-passwords.bin");
            _identityProvider = new FileIdentityProvider();
            _renamedPathProbe = new RenamedDocumentPathProbe(_identityProvider);
        }

        public string? Get(string filePath, DocumentPasswordKind kind)
        {
            return Find(filePath, kind)?.Password;
        }

        public void Upsert(string filePath, DocumentPasswordKind kind, string password)
        {
            DocumentPasswordQuery query = _identityProvider.CreateQuery(filePath);
            DocumentPasswordRecord? previous = Find(filePath, kind);
            DocumentPasswordRecord record = new DocumentPasswordRecord(
                filePath, kind, password, query.EncryptedFileSha256, query.FileId, DateTime.UtcNow.Ticks);
            lock (s_fileLock)
            {
                List<DocumentPasswordRecord> records = Load()
                    .Where(r => !IsSameRecord(r, previous) && !(r.Kind == kind && SamePath(r.FilePath, filePath)))
                    .ToList();
                records.Add(record);
                Save(records);
            }
        }

        public void Invalidate(string filePath, DocumentPasswordKind kind)
        {
            DocumentPasswordRecord? record = Find(filePath, kind);
            if (record is null)
            {
                return;
            }

            lock (s_fileLock)
            {
                Save(Load().Where(r => !IsSameRecord(r, record)).ToList());
            }
        }

        /// <summary>
        /// Removes a record as <see cref="ListRecords"/> gave it, whether or not its document is still
        /// there (the password list deletes what it listed).
        /// </summary>
        public void Remove(DocumentPasswordRecord record)
        {
            lock (s_fileLock)
            {
                Save(Load().Where(r => !IsSameRecord(r, record)).ToList());
            }
        }

        public IReadOnlyList<DocumentPasswordRecord> ListRecords()
        {
            lock (s_fileLock)
            {
                return Load();
            }
        }

        public PasswordLookupResult Resolve(DocumentPasswordQuery query, DocumentPasswordKind kind)
        {
            List<DocumentPasswordRecord> newestFirst = ListRecords()
                .Where(r => r.Kind == kind)
                .OrderByDescending(r => r.UpdatedAtTicks)
                .ToList();
            DocumentPasswordRecord? record =
                newestFirst.FirstOrDefault(r => SameId(r.EncryptedFileSha256, query.EncryptedFileSha256))
                ?? newestFirst.FirstOrDefault(r => SameId(r.FileId, query.FileId));
            return new PasswordLookupResult(record);
        }

        /// <summary>
        /// The newest record saved under this path whose file is still there; failing that, the
        /// record the renamed-path probe finds from the document's file name.
        /// </summary>
        private DocumentPasswordRecord? Find(string filePath, DocumentPasswordKind kind)
        {
            DocumentPasswordRecord? byPath = ListRecords()
                .Where(r => r.Kind == kind && SamePath(r.FilePath, filePath))
                .OrderByDescending(r => r.UpdatedAtTicks)
                .FirstOrDefault();
            if (byPath is not null && FileIsThere(filePath))
            {
                return byPath;
            }

            return _renamedPathProbe.TryResolve(DisplayName(filePath), this, kind)?.Lookup.Record;
        }

        /// <summary>
        /// A OneDrive URL counts as there when it has no local copy to check.
        /// </summary>
        private bool FileIsThere(string filePath)
        {
            if (filePath.IndexOf("://", StringComparison.Ordinal) < 0)
            {
                return File.Exists(filePath);
            }

            string? localPath = _identityProvider.TryResolveOneDriveLocalPath(filePath);
            return localPath is null || File.Exists(localPath);
        }

        private static string DisplayName(string filePath)
        {
            int separator = filePath.LastIndexOfAny(new[] { '/', '\\' });
            return separator < 0 ? filePath : filePath.Substring(separator + 1);
        }

        private static bool SamePath(string? left, string? right) =>
            !string.IsNullOrWhiteSpace(left) && string.Equals(left, right, StringComparison.OrdinalIgnoreCase);

        private static bool SameId(string? saved, string? queried) =>
            !string.IsNullOrWhiteSpace(saved) && string.Equals(saved, queried, StringComparison.OrdinalIgnoreCase);

        private static bool IsSameRecord(DocumentPasswordRecord left, DocumentPasswordRecord? right) =>
            right is not null && left.Kind == right.Kind && left.UpdatedAtTicks == right.UpdatedAtTicks && left.FilePath == right.FilePath;

        /// <summary>
        /// Call only while holding the lock. A missing file, or one this user cannot decrypt, holds no
        /// records.
        /// </summary>
        private List<DocumentPasswordRecord> Load()
        {
            if (!File.Exists(_filePath))
            {
                return new List<DocumentPasswordRecord>();
            }

            try
            {
                byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(_filePath), null, DataProtectionScope.CurrentUser);
                return JsonConvert.DeserializeObject<List<DocumentPasswordRecord>>(Encoding.UTF8.GetString(plain))
                    ?? new List<DocumentPasswordRecord>();
            }
            catch (CryptographicException)
            {
                return new List<DocumentPasswordRecord>();
            }
            catch (JsonException)
            {
                return new List<DocumentPasswordRecord>();
            }
        }

        /// <summary>
        /// Call only while holding the lock.
        /// </summary>
        private void Save(List<DocumentPasswordRecord> records)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(records));
            File.WriteAllBytes(_filePath, ProtectedData.Protect(plain, null, DataProtectionScope.CurrentUser));
        }
    }
}
