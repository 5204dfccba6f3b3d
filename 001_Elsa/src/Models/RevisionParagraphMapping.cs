/*
 * Maps a paragraph's kept text spans between two offset spaces: FromDeletedTexts walks the deleted
 * ranges and emits one entry per kept span, with its start shifted back by the deleted length
 * before it; RestoreRange projects a range onto original offsets, possibly as several pieces; and
 * ApplyToString joins each entry's original slice of a string.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Elsa.Models;

public class RevisionParagraphMapping : IEquatable<RevisionParagraphMapping>
{
    private readonly List<RevisionAppliedRange> _revisionAppliedRanges;

    public RevisionParagraphMapping(List<RevisionAppliedRange> revisionAppliedRanges)
    {
        _revisionAppliedRanges = revisionAppliedRanges;
    }

    public bool Equals(RevisionParagraphMapping? other)
    {
        if (other == null)
        {
            return false;
        }

        // The reference check short-circuits before the element-by-element comparison.
        if (this == other)
        {
            return true;
        }

        return this._revisionAppliedRanges.SequenceEqual(other._revisionAppliedRanges);
    }

    public SplittedOffsetRange RestoreRange(OffsetRange range)
    {
        var resolvedOriginalRanges = new List<OffsetRange>();
        foreach (var ar in _revisionAppliedRanges)
        {
            if (range.End > ar.RevisionAppliedStart && ar.RevisionAppliedEnd > range.Start)
            {
                var intersectionStart = Math.Max(ar.RevisionAppliedStart, range.Start);
                var intersectionEnd = Math.Min(ar.RevisionAppliedEnd, range.End);

                var relativeStart = intersectionStart - ar.RevisionAppliedStart;
                var start = ar.OriginalStart + relativeStart;
                var len = intersectionEnd - intersectionStart;
                // Example: an entry applied from 5 to 17 with original start 8, and a range of 10
                // to 12, give intersection 10 to 12 and relative start 5, so the original range is
                // 13 to 15.
                resolvedOriginalRanges.Add(new OffsetRange(start, start + len));
            }
        }

        return new SplittedOffsetRange(resolvedOriginalRanges);
    }

    /**
     * /// Builds <see cref="RevisionParagraphMapping" /> from the given <see cref="OOXmlDeletedText" /> instances.
     * <param name="deleted">The list of deleted texts to process.</param>
     * <param name="paragraphStart">The starting offset of the paragraph.</param>
     * <param name="paragraphEnd">The ending offset of the paragraph.</param>
     * <returns>The built <see cref="RevisionParagraphMapping" /> object.</returns>
     */
    public static RevisionParagraphMapping FromDeletedTexts(List<OOXmlDeletedText> deleted, int paragraphStart, int paragraphEnd)
    {
        var start = 0;
        var deletedLength = 0;
        var revisionAppliedRanges = new List<RevisionAppliedRange>();

        foreach (var t in deleted)
        {
            // Deleted ranges are paragraph-relative; shifting them by paragraphStart lets them be
            // tested against the absolute paragraph bounds, after which they are clipped and made
            // relative again below.
            var drange = new OffsetRange(t.Range.Start + paragraphStart, t.Range.End + paragraphStart);
            if (!drange.Intersects(new OffsetRange(paragraphStart, paragraphEnd)))
            {
                continue;
            }

            var intStart = Math.Max(drange.Start, paragraphStart) - paragraphStart;
            var intEnd = Math.Min(drange.End, paragraphEnd) - paragraphStart;
            // A deletion that begins at the cursor, say right after one ending at 8, leaves no
            // kept text between them, so no entry is added.
            if (start >= intStart)
            {
                deletedLength += intEnd - start;
                start = intEnd;
                continue;
            }

            // Example: a paragraph of length 20 with a deletion at 5 to 8 adds (0, 5, 0) here,
            // then (8, 20, 5) after the loop.
            revisionAppliedRanges.Add(new RevisionAppliedRange(start, intStart, start - deletedLength));

            deletedLength += intEnd - intStart;
            start = intEnd;
        }

        var txtLength = paragraphEnd - paragraphStart;
        // Skipped when the last deletion runs to the paragraph end.
        if (start != txtLength)
        {
            revisionAppliedRanges.Add(
                new RevisionAppliedRange(start, paragraphEnd - paragraphStart, start - deletedLength)
            );
        }

        return new RevisionParagraphMapping(revisionAppliedRanges);
    }

    public string ApplyToString(string text)
    {
        var sb = new StringBuilder();
        foreach (var range in _revisionAppliedRanges)
        {
            sb.Append(text.Substring(range.OriginalStart, range.OriginalEnd - range.OriginalStart));
        }

        return sb.ToString();
    }
}
