namespace Elsa.Authentication.Storage
{
    /// <summary>
    /// The identity of a file on disk, matched against the identity saved in each record. Either part
    /// is null when it cannot be read.
    /// </summary>
    public sealed class DocumentPasswordQuery
    {
        public DocumentPasswordQuery(string? encryptedFileSha256, string? fileId)
        {
            EncryptedFileSha256 = encryptedFileSha256;
            FileId = fileId;
        }

        public string? EncryptedFileSha256 { get; }

        public string? FileId { get; }
    }
}
