using System;
using System.Collections.Generic;
using System.Linq;
using Elsa.Services.OOXmlParserService;

namespace Elsa.Utils;

/// <summary>
/// Value equality of parsed documents: the same table-of-contents ranges and the same paragraphs,
/// field by field (lists by their items). A missing list equals an empty one.
/// </summary>
public sealed class OOXmlDocumentEqualityComparer : IEqualityComparer<OOXmlDocument>
{
    public bool Equals(OOXmlDocument x, OOXmlDocument y)
    {
        // Null and empty arrays are equal, and TOC ranges are compared by their own Equals.
        return SequenceEqual(x.TocRanges, y.TocRanges, (a, b) => a.Equals(b))
            && SequenceEqual(x.Paragraphs, y.Paragraphs, ParagraphEquals);
    }

    public int GetHashCode(OOXmlDocument obj)
    {
        unchecked
        {
            // The hash uses only the TOC count and each paragraph's Start, End and Text. Equals
            // compares all of these, so equal documents hash alike, and a missing TOC hashes like
            // an empty one (0).
            var hash = obj.TocRanges?.Length ?? 0;
            foreach (var paragraph in obj.Paragraphs ?? Array.Empty<OOXmlParagraph>())
            {
                // Overflow wraps because the block is unchecked. For example, hash 1 and Start 5
                // give 1 * 397 ^ 5 = 392.
                hash = (hash * 397) ^ paragraph.Start;
                hash = (hash * 397) ^ paragraph.End;
                hash = (hash * 397) ^ (paragraph.Text?.GetHashCode() ?? 0);
            }

            return hash;
        }
    }

    /// <summary>
    /// Two paragraphs are equal when every field is (lists by their items).
    /// </summary>
    internal static bool ParagraphEquals(OOXmlParagraph x, OOXmlParagraph y)
    {
        return x.ParaId == y.ParaId
            && x.Start == y.Start
            && x.End == y.End
            && x.Text == y.Text
            && x.RevisionAppliedText == y.RevisionAppliedText
            && x.TextDirection == y.TextDirection
            && x.NumberingScope.Id == y.NumberingScope.Id
            && x.NumberingScope.Kind == y.NumberingScope.Kind
            && x.NumberingScope.Title == y.NumberingScope.Title
            && x.NumberingText == y.NumberingText
            && x.AcceptedNumberingText == y.AcceptedNumberingText
            && x.ListLevelNumber == y.ListLevelNumber
            && x.ListValue == y.ListValue
            && Nullable.Equals(x.NumberingDetection?.Type, y.NumberingDetection?.Type)
            && Nullable.Equals(x.NumberingDetection?.Level, y.NumberingDetection?.Level)
            && x.NumberingDetection?.Number == y.NumberingDetection?.Number
            && x.NumberingDetection?.Text == y.NumberingDetection?.Text
            && SequenceEqual(x.HiddenRanges, y.HiddenRanges, (a, b) => a.Equals(b))
            && SequenceEqual(x.DeletedTexts, y.DeletedTexts, (a, b) => a.Range.Equals(b.Range) && a.Text == b.Text);
    }

    /// <summary>
    /// A null array counts as empty. A length mismatch returns at once, and otherwise items are
    /// compared by index until the first mismatch.
    /// </summary>
    private static bool SequenceEqual<T>(T[]? x, T[]? y, Func<T, T, bool> equals)
    {
        x ??= Array.Empty<T>();
        y ??= Array.Empty<T>();
        if (x.Length != y.Length)
        {
            return false;
        }

        return !x.Where((item, i) => !equals(item, y[i])).Any();
    }
}
