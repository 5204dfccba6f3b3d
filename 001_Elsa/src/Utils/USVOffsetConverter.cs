namespace Elsa.Utils;

/// <summary>
/// Converts offsets counted in Unicode scalar values (code points, as the servers count them)
/// into UTF-16 indices of a .NET string, where a character outside the BMP takes two chars.
/// </summary>
public static class USVOffsetConverter
{
    /// <summary>
    /// Returns the UTF-16 index of the scalar value at usvOffset in text. An offset past the end
    /// gives text.Length.
    /// </summary>
    public static int ToUtf16Offset(string text, int usvOffset)
    {
        var index = 0;
        for (var count = 0; count < usvOffset && index < text.Length; count++)
        {
            index += char.IsHighSurrogate(text[index]) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1])
                ? 2
                : 1;
        }

        return index;
    }
}
