using Newtonsoft.Json;

namespace Elsa.Authentication.Storage
{
    /// <summary>
    /// One saved password: the path it was saved under and the identity the file had then.
    /// </summary>
    public sealed class DocumentPasswordRecord
    {
        [JsonConstructor]
        public DocumentPasswordRecord(string filePath, DocumentPasswordKind kind, string password, string? encryptedFileSha256, string? fileId, long updatedAtTicks)
        {
            FilePath = filePath;
            Kind = kind;
            Password = password;
            EncryptedFileSha256 = encryptedFileSha256;
            FileId = fileId;
            UpdatedAtTicks = updatedAtTicks;
        }

        /// <summary>The path or URL the document had when the password was saved.</summary>
        public string FilePath { get; }

        public DocumentPasswordKind Kind { get; }

        public string Password { get; }

        /// <summary>SHA-256 (hex) of the encrypted file's bytes when the password was saved.</summary>
        public string? EncryptedFileSha256 { get; }

        /// <summary>The file system's id of the file when the password was saved.</summary>
        public string? FileId { get; }

        /// <summary>UTC ticks of the last save.</summary>
        public long UpdatedAtTicks { get; }
    }
}
