namespace Elsa.Utils;

/// <summary>
/// The fixed strings used when paragraph texts are joined into one text for a server and split
/// back again, so that both sides count offsets over the same characters.
/// </summary>
public static class UnifiedTypingRuleSet
{
    public const string Empty = "";

    /// <summary>
    /// Ends each paragraph in the joined text.
    /// </summary>
    public const string ParagraphBreak = "\n";

    /// <summary>
    /// Separates a list string (numbering) from the paragraph text that follows it.
    /// </summary>
    public const string Whitespace = " ";
}
