/*
 * Finds the stored password record for a Word document whose current path matches no stored row,
 * by guessing where the renamed file might be. BuildCandidatePaths takes the parent directories of
 * the most recently updated store records, up to 16 distinct ones. For each directory it forms
 * candidates from the display-name stem plus .docx and .doc. TryResolve checks that each candidate
 * exists, builds an identity query from it and returns the first candidate the store resolves to a
 * record. Failures while listing records return null, and failures while checking a candidate skip
 * that candidate.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Elsa.Authentication.Storage
{
    /// <summary>
    /// Rename fallback: when <c>FilePath</c>-based identity misses, probe sibling paths in the parent
    /// directories of known store rows. Still O(k) with k ≤ 16 distinct parent directories.
    /// </summary>
    public sealed class RenamedDocumentPathProbe
    {
        /// <summary>
        /// Limits distinct parent directories, not candidates, so with two extensions at most 32
        /// paths are produced.
        /// </summary>
        private const int MaxProbedDirectories = 16;
        /// <summary>
        /// Order matters: in every directory the .docx candidate is probed before the .doc one.
        /// </summary>
        private static readonly string[] s_wordExtensions = { ".docx", ".doc" };

        private readonly FileIdentityProvider _identityProvider;

        public RenamedDocumentPathProbe(FileIdentityProvider identityProvider)
        {
            _identityProvider = identityProvider;
        }

        public RenamedDocumentPathProbeResult? TryResolve(string? displayNameHint, IPasswordStore store, DocumentPasswordKind kind)
        {
            IReadOnlyList<DocumentPasswordRecord> records;
            try
            {
                records = store.ListRecords();
            }
            catch
            {
                // A store that throws while listing makes the probe report no match instead of
                // propagating the error.
                return null;
            }

            IReadOnlyList<string> candidatePaths = BuildCandidatePaths(displayNameHint, records);
            foreach (string candidatePath in candidatePaths)
            {
                bool exists;
                try
                {
                    // Paths containing "://" are treated as URLs and checked through the local
                    // path the identity provider maps them to; a null mapping counts as missing.
                    if (candidatePath.IndexOf("://", StringComparison.Ordinal) >= 0)
                    {
                        string? localPath = _identityProvider.TryResolveOneDriveLocalPath(candidatePath);
                        exists = localPath is not null && File.Exists(localPath);
                    }
                    else
                    {
                        exists = File.Exists(candidatePath);
                    }
                }
                catch
                {
                    // An error while checking existence skips only this candidate.
                    continue;
                }

                if (!exists)
                {
                    continue;
                }

                DocumentPasswordQuery query = _identityProvider.CreateQuery(candidatePath);
                // With neither a content hash nor a file id, the query has nothing to match on, so
                // the store is not asked.
                if (string.IsNullOrWhiteSpace(query.EncryptedFileSha256) && string.IsNullOrWhiteSpace(query.FileId))
                {
                    continue;
                }

                PasswordLookupResult lookup = store.Resolve(query, kind);
                // The first candidate that resolves wins, so candidate order decides between
                // several possible matches.
                if (lookup.Record is not null)
                {
                    return new RenamedDocumentPathProbeResult(candidatePath, query, lookup);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds path candidates from the display name stem in at most 16 parent directories.
        /// </summary>
        public static IReadOnlyList<string> BuildCandidatePaths(string? displayNameHint, IEnumerable<DocumentPasswordRecord> records)
        {
            List<string> candidates = new List<string>();
            string stem = NormalizeStem(displayNameHint);
            if (stem.Length == 0)
            {
                return candidates;
            }

            // A stem containing characters invalid in a file name, such as a path separator,
            // produces no candidates at all.
            if (stem.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return candidates;
            }

            List<DocumentPasswordRecord> ordered = new List<DocumentPasswordRecord>(records);
            // Newest first, so when more than 16 directories exist, the folders of the most
            // recently updated records are the ones probed.
            ordered.Sort((left, right) => right.UpdatedAtTicks.CompareTo(left.UpdatedAtTicks));

            // Case-insensitive, so folders differing only in casing count once toward the limit.
            HashSet<string> seenDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DocumentPasswordRecord record in ordered)
            {
                if (seenDirectories.Count >= MaxProbedDirectories)
                {
                    break;
                }

                string? filePath = record.FilePath;
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    continue;
                }

                if (filePath.IndexOf("://", StringComparison.Ordinal) >= 0)
                {
                    int lastSlash = filePath.LastIndexOf('/');
                    if (lastSlash <= 0)
                    {
                        continue;
                    }

                    string parent = filePath.Substring(0, lastSlash);
                    if (!seenDirectories.Add(parent))
                    {
                        continue;
                    }

                    // "%" is escaped first so the escapes added for "#" and "?" are not encoded
                    // again; for example, "Q1 #2" becomes "Q1 %232".
                    string encodedStem = stem.Replace("%", "%25").Replace("#", "%23").Replace("?", "%3F");
                    for (int i = 0; i < s_wordExtensions.Length; i++)
                    {
                        candidates.Add(parent + "/" + encodedStem + s_wordExtensions[i]);
                    }

                    continue;
                }

                string? directory;
                try
                {
                    // Malformed local paths that make this throw cause the record to be skipped.
                    directory = Path.GetDirectoryName(filePath);
                }
                catch
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(directory) || !seenDirectories.Add(directory))
                {
                    continue;
                }

                for (int i = 0; i < s_wordExtensions.Length; i++)
                {
                    candidates.Add(Path.Combine(directory, stem + s_wordExtensions[i]));
                }
            }

            return candidates;
        }

        /// <summary>
        /// Trims the hint and strips one trailing .docx or .doc in any casing, so " Report.DOCX "
        /// becomes "Report"; null or whitespace gives an empty stem.
        /// </summary>
        private static string NormalizeStem(string? displayNameHint)
        {
            if (string.IsNullOrWhiteSpace(displayNameHint))
            {
                return string.Empty;
            }

            string trimmed = displayNameHint!.Trim();
            if (trimmed.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                return trimmed.Substring(0, trimmed.Length - 5);
            }

            if (trimmed.EndsWith(".doc", StringComparison.OrdinalIgnoreCase))
            {
                return trimmed.Substring(0, trimmed.Length - 4);
            }

            return trimmed;
        }
    }

    /// <summary>
    /// Bundles the matched path, the query built from it and the store's lookup, so callers can use
    /// the hit without rebuilding them.
    /// </summary>
    public sealed class RenamedDocumentPathProbeResult
    {
        public RenamedDocumentPathProbeResult(string path, DocumentPasswordQuery query, PasswordLookupResult lookup)
        {
            Path = path;
            Query = query;
            Lookup = lookup;
        }

        public string Path { get; }

        public DocumentPasswordQuery Query { get; }

        public PasswordLookupResult Lookup { get; }
    }
}
