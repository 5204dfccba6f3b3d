namespace Elsa.Utils;

/// <summary>
/// Cuts the sentence around a span out of a paragraph text.
/// </summary>
public static class SentenceExtractor
{
    /// <summary>
    /// Characters that end a sentence; the terminator belongs to the sentence it ends. Periods are
    /// left out because numbering such as "1." or "１．" uses them.
    /// </summary>
    private static readonly char[] Terminators = ['。', '！', '？', '!', '?', '\r', '\n', '\v'];

    /// <summary>
    /// Returns the text from just after the last terminator before start up to and including the
    /// first terminator at or after end (or the paragraph's end), with surrounding white space
    /// trimmed. start and end are UTF-16 indices into text.
    /// </summary>
    public static string Extract(string text, int start, int end)
    {
        var sentenceStart = start > 0 ? text.LastIndexOfAny(Terminators, start - 1) + 1 : 0;

        var terminatorIndex = end < text.Length ? text.IndexOfAny(Terminators, end) : -1;
        var sentenceEnd = terminatorIndex < 0 ? text.Length : terminatorIndex + 1;

        return text.Substring(sentenceStart, sentenceEnd - sentenceStart).Trim();
    }
}
