/*
 * Returns the start index and text of each (--...--) span; the lazy pattern makes "(--a--)
 * (--b--)" give two matches, at 0 and 8. Null text gives an empty list.
 */
using System.Text.RegularExpressions;

namespace Elsa.Plugins.CommentPlugin;

public class Matcher
{
    private static readonly string Pattern = @"\(--.*?--\)";
    public static List<(int index, string value)> FindAllInlineComment(string text)
    {
        if (text == null) return new List<(int, string)>();

        var hits = Regex.Matches(text, Pattern);
        var results = new List<(int, string)>(hits.Count);
        foreach (Match hit in hits)
        {
            results.Add((hit.Index, hit.Value.Trim()));
        }
        return results;
    }
}
