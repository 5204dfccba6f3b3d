/*
 * Normalizes Word text: null stays null, one exact marker value becomes empty, and otherwise
 * matches of one pattern are deleted before matches of a second are replaced.
 */
using System.Text.RegularExpressions;

namespace Elsa.Models
{
    public static class WordText
    {
        private static readonly Regex _codesToMerge = new(asu.cfx.JM(), RegexOptions.Compiled);
        private static readonly Regex _spaceCodesToVertical = new(asu.cfx.Jm(), RegexOptions.Compiled);

        public static string? Cleanup(string? text)
        {
            return text is null ? null
                : text == asu.cfx.Cf() ? string.Empty
                : _spaceCodesToVertical.Replace(_codesToMerge.Replace(text, string.Empty), asu.cfx.cd());
        }
    }
}
