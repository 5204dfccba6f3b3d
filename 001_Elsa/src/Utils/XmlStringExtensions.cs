using System.Text;

namespace Elsa.Utils;

/// <summary>
/// String helpers for XML text.
/// </summary>
public static class XmlStringExtensions
{
    /// <summary>
    /// Drops the characters XML 1.0 does not allow (control characters other than tab, line feed
    /// and carriage return, unpaired surrogates, U+FFFE and U+FFFF), so that the text parses.
    /// </summary>
    public static string SanitizeXmlString(this string xml)
    {
        if (string.IsNullOrEmpty(xml))
        {
            return xml ?? string.Empty;
        }

        StringBuilder? builder = null;
        for (var i = 0; i < xml.Length; i++)
        {
            var c = xml[i];
            var pair = char.IsHighSurrogate(c) && i + 1 < xml.Length && char.IsLowSurrogate(xml[i + 1]);
            var allowed = pair
                || c == '\t' || c == '\n' || c == '\r'
                || (c >= 0x20 && c <= 0xD7FF)
                || (c >= 0xE000 && c <= 0xFFFD);
            if (!allowed)
            {
                // The copy starts at the first character dropped.
                builder ??= new StringBuilder(xml, 0, i, xml.Length);
                continue;
            }

            builder?.Append(c);
            if (pair)
            {
                builder?.Append(xml[i + 1]);
                i++;
            }
        }

        return builder?.ToString() ?? xml;
    }
}
