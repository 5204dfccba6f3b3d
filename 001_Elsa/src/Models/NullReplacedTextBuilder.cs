using System.Collections.Generic;

namespace Elsa.Models
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Word's text of a paragraph can hold NUL characters (where the text has an object Word
    /// gives no character for). These helpers find them and give the text with each NUL character
    /// replaced by a space (VirtualParagraph's nullReplacedText).
    /// </summary>
    internal static class NullReplacedTextBuilder
    {
        /// <summary>
        /// The range's text, the text with its NUL characters replaced, and the ranges of the NUL
        /// characters (merged).
        /// </summary>
        public static (string text, string nullReplacedText, List<OffsetRange> nullRanges) ResolveText(Word.Range range)
        {
            var text = range.Text ?? string.Empty;
            var nullRanges = new List<OffsetRange>();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\0')
                {
                    nullRanges.Add(new OffsetRange(i, i + 1));
                }
            }

            nullRanges = OffsetRange.MergeRanges(nullRanges);
            return (text, BuildNullReplacedText(text, nullRanges), nullRanges);
        }

        /// <summary>
        /// The text with every character inside the given ranges replaced by a space; parts of a
        /// range past the end of the text are ignored.
        /// </summary>
        public static string BuildNullReplacedText(string text, List<OffsetRange> nullRanges)
        {
            if (string.IsNullOrEmpty(text) || nullRanges == null || nullRanges.Count == 0)
            {
                return text ?? string.Empty;
            }

            var characters = text.ToCharArray();
            foreach (var range in nullRanges)
            {
                for (var i = range.Start; i < range.End && i < characters.Length; i++)
                {
                    if (i >= 0)
                    {
                        characters[i] = ' ';
                    }
                }
            }

            return new string(characters);
        }
    }
}
