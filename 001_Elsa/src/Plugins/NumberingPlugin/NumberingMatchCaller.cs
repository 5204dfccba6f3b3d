using System.Security.Cryptography;
using System.Text;
using Elsa.Models;

namespace Elsa.Plugins.NumberingPlugin
{
    /// <summary>
    /// Helpers for the requests to the numbering matcher.
    /// </summary>
    public static class NumberingMatchCaller
    {
        /// <summary>
        /// The key the matcher knows a paragraph by across renumbering: the SHA-256 (lower-case
        /// hex) of its revision-applied text, which leaves out its list number.
        /// </summary>
        public static string ParagraphTextKey(VirtualParagraph paragraph)
        {
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(paragraph.RevisionAppliedText ?? string.Empty));
            var builder = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
            {
                builder.Append(b.ToString("x2"));
            }

            return builder.ToString();
        }
    }
}
