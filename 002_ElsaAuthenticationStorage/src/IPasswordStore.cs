using System.Collections.Generic;

namespace Elsa.Authentication.Storage
{
    /// <summary>
    /// Saved document passwords of the current user.
    /// </summary>
    public interface IPasswordStore
    {
        /// <summary>
        /// Returns the saved password of the given kind for the document at <paramref name="filePath"/>,
        /// or null when none is saved.
        /// </summary>
        string? Get(string filePath, DocumentPasswordKind kind);

        /// <summary>
        /// Saves the password for the document, replacing the one saved for it before.
        /// </summary>
        void Upsert(string filePath, DocumentPasswordKind kind, string password);

        /// <summary>
        /// Removes the password that <see cref="Get"/> would return for the document.
        /// </summary>
        void Invalidate(string filePath, DocumentPasswordKind kind);

        /// <summary>
        /// All saved records.
        /// </summary>
        IReadOnlyList<DocumentPasswordRecord> ListRecords();

        /// <summary>
        /// Finds the newest record of the kind whose saved identity matches the query: by hash first,
        /// then by file id.
        /// </summary>
        PasswordLookupResult Resolve(DocumentPasswordQuery query, DocumentPasswordKind kind);
    }
}
