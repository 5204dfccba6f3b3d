/*
 * Checks a caller-supplied local file path and returns false with an error message for the first
 * rule it breaks, leaving the error empty on success. The path must be non-blank and absolute, and
 * no segment may equal a fixed value. It must also end in a non-empty name that has no trailing
 * dot or space and no colon. Finally, its extension must be in AllowedExtensions. IsAbsolutePath
 * accepts a leading slash, either of two fixed prefixes, or a drive letter followed by a colon and
 * a separator.
 */
using System;
using System.IO.Compression;

namespace Elsa.Lib
{
    internal static class LocalFilePathValidator
    {
        /// <summary>
        /// Entries are compared against the text after the last dot, without the dot, ignoring
        /// letter case.
        /// </summary>
        public static readonly System.Collections.Generic.HashSet<string> AllowedExtensions = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            asu.cfx.dN(), asu.cfx.dn(), asu.cfx.dO(), asu.cfx.@do(), asu.cfx.dP(), asu.cfx.dp()
        };

        public static bool TryValidate(string rawPath, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrWhiteSpace(rawPath))
            {
                error = asu.cfx.dI();
                return false;
            }
            if (!IsAbsolutePath(rawPath))
            {
                error = asu.cfx.di();
                return false;
            }

            // Splitting on both separators checks mixed-slash paths segment by segment, and a
            // trailing separator leaves an empty last segment that is rejected below.
            string[] segments = rawPath.Split(new[] { '\\', '/' });
            foreach (string component in segments)
            {
                if (component == asu.cfx.dJ())
                {
                    error = asu.cfx.dj();
                    return false;
                }
            }

            string lastComponent = segments[segments.Length - 1];
            if (string.IsNullOrEmpty(lastComponent))
            {
                error = asu.cfx.dK();
                return false;
            }

            char lastChar = lastComponent[lastComponent.Length - 1];
            if (lastChar == '.' || lastChar == ' ')
            {
                error = asu.cfx.dk();
                return false;
            }
            if (lastComponent.IndexOf(':') >= 0)
            {
                error = asu.cfx.dL();
                return false;
            }

            string ext = null;
            int dotIndex = lastComponent.LastIndexOf('.');
            // dotIndex > 0 gives a name that only starts with a dot, such as ".cfg", no extension;
            // for "a.txt" dotIndex is 1, so ext is "txt".
            if (dotIndex > 0 && dotIndex < lastComponent.Length - 1)
            {
                ext = lastComponent.Substring(dotIndex + 1);
            }
            if (ext == null || !AllowedExtensions.Contains(ext))
            {
                error = ext == null ? asu.cfx.dM() : asu.cfx.dl() + ext;
                return false;
            }

            return true;
        }

        private static bool IsAbsolutePath(string path)
        {
            if (path.Length == 0) return false;
            if (path[0] == '/') return true;
            if (path.StartsWith(asu.cfx.bz(), StringComparison.Ordinal)) return true;
            if (path.StartsWith(asu.cfx.dm(), StringComparison.Ordinal)) return true;
            // "C:\x" passes, while the drive-relative "C:x" falls through and returns false.
            if (path.Length >= 3 && IsAsciiLetter(path[0]) && path[1] == ':')
            {
                if (path[2] == '\\' || path[2] == '/')
                    return true;
            }
            return false;
        }

        private static bool IsAsciiLetter(char c)
        {
            return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z';
        }
    }
}
