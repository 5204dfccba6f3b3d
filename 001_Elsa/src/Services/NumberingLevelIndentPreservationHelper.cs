/*
 * Extracts a paragraph's number text and compares two such texts. GetNumberText takes the
 * revision-applied text, falling back to plain text, removes the first match of each of two
 * patterns, then normalizes it. Normalizing trims the text and replaces hyphen-pattern matches.
 * NumbersMatch normalizes both inputs the same way and also accepts an empty side when the other
 * side is a caption detected at line start.
 */
using System;
using System.Text.RegularExpressions;
using asu;
using Elsa.Models;
using Elsa.Word;
using Elsa.Plugins.NumberingPlugin;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Elsa.Services
{
    internal static class NumberingLevelIndentPreservationHelper
    {
        public static string GetNumberText(VirtualParagraph paragraph)
        {
            // A null on both sources yields an empty string, so the regex calls below never
            // receive null.
            string text = paragraph.RevisionAppliedText ?? paragraph.Text ?? string.Empty;
            // Count 1 removes only the first match, and the case-sensitive pattern runs before the
            // case-insensitive one.
            text = PrefixPattern.Replace(text, string.Empty, 1);
            text = CaseInsensitivePrefixPattern.Replace(text, string.Empty, 1);
            return NormalizeNumberText(text);
        }

        internal static string NormalizeNumberText(string text)
        {
            string trimmed = text.Trim();
            return HyphenPattern.Replace(trimmed, cfx.EY());
        }

        internal static bool NumbersMatch(string existingText, string firstDetectedText)
        {
            string existingNormalized = NormalizeNumberText(existingText);
            string firstDetectedNormalized = NormalizeNumberText(firstDetectedText);

            if (string.Equals(existingNormalized, firstDetectedNormalized, StringComparison.Ordinal))
            {
                return true;
            }

            // Example: an empty string against a text with a detected caption returns true. Two
            // empty strings already matched the ordinal check above.
            return (existingNormalized.Length == 0 && IsPlaceholderCaptionText(firstDetectedNormalized))
                || (firstDetectedNormalized.Length == 0 && IsPlaceholderCaptionText(existingNormalized));
        }

        private static bool IsPlaceholderCaptionText(string normalizedText)
        {
            return ArticleCaption.DetectCaptionFromLineStart(normalizedText) != null;
        }

        private static readonly Regex PrefixPattern = new Regex(cfx.gv(), RegexOptions.Compiled);

        private static readonly Regex CaseInsensitivePrefixPattern = new Regex(cfx.gW(), RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex HyphenPattern = new Regex(cfx.gw(), RegexOptions.Compiled);
    }
}
