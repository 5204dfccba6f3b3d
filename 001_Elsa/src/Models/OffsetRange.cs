/*
 * Models a half-open span of offsets [Start, End) and the arithmetic that keeps such spans aligned
 * with edited text. Shift and Remove adjust a range for one inserted or deleted span, and
 * DiffRanges.ApplyToOffsetRanges calls them once per edit. MergeRanges and Merge combine spans,
 * while Intersects and Contains test them.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Elsa.Models
{
    public struct OffsetRange : IOffsetRange, IEquatable<OffsetRange>
    {
        private readonly int _start;
        private readonly int _end;

        public OffsetRange(int start, int end)
        {
            // A span may be empty, with start equal to end, but it can never be reversed.
            if (end < start)
                throw new ArgumentException(nameof(end));
            _start = start;
            _end = end;
        }

        public readonly int Start => _start;
        public readonly int End => _end;

        public int Length => End - Start;

        public bool Intersects([NotNull] IOffsetRange other)
        {
            // Ranges that only touch at an edge do not count as intersecting.
            if (End == other.Start || Start == other.End)
                return false;
            return Start < other.End && other.Start < End;
        }

        public bool Equals(OffsetRange other)
        {
            return Start == other.Start && End == other.End;
        }

        #pragma warning disable BAN022
        [ContractAnnotation("null => false")]
        #pragma warning restore BAN022
        public override bool Equals(object obj)
        {
            return obj is OffsetRange range && Equals(range);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Start * 397) ^ End;
            }
        }

        /// <summary>
        /// An insert starting at or before Start pushes the whole range right, one starting inside
        /// the range extends End, and one at or after End leaves the range as it is. For [5,10),
        /// insert [5,8) gives [8,13), [7,9) gives [5,12) and [10,12) gives [5,10).
        /// </summary>
        public OffsetRange Shift(OffsetRange range)
        {
            if (range.End <= Start || range.Start <= Start)
            {
                var shiftLength = range.Length;
                return new OffsetRange(Start + shiftLength, End + shiftLength);
            }

            if (range.Start < End)
            {
                var extendLength = range.Length;
                return new OffsetRange(Start, End + extendLength);
            }

            return this;
        }

        public OffsetRange Merge(OffsetRange other)
        {
            // Only ranges that touch end to start are joined; overlapping or separate ranges leave
            // this one unchanged.
            if (End == other.Start || Start == other.End)
                return new OffsetRange(Math.Min(Start, other.Start), Math.Max(End, other.End));
            return this;
        }

        [NotNull]
        public static List<OffsetRange> MergeRanges([CanBeNull] List<OffsetRange> ranges)
        {
            if (ranges == null || ranges.Count == 0) return new List<OffsetRange>();

            // Sorts the caller's list in place, then sweeps it once, joining each range that
            // overlaps or touches the current one. For example, [1,3), [2,5), [5,6), [8,9) become
            // [1,6), [8,9).
            ranges.Sort((c, d) => c.Start.CompareTo(d.Start));

            var rangesWork = new List<OffsetRange>();
            var firstRange = ranges[0];

            for (var i = 1; i < ranges.Count; i++)
                if (firstRange.End >= ranges[i].Start)
                {
                    firstRange = new OffsetRange(firstRange.Start, Math.Max(firstRange.End, ranges[i].End));
                }
                else
                {
                    rangesWork.Add(firstRange);
                    firstRange = ranges[i];
                }

            rangesWork.Add(firstRange);
            return rangesWork;
        }

        public bool Contains(int value)
        {
            return value >= Start && value < End;
        }

        public OffsetRange? Remove(OffsetRange other)
        {
            // The cases are tested in order, so each later case can assume the removed span
            // overlaps this one. For [5,10), removing [0,2) gives [3,8), [3,7) gives [3,6), [8,12)
            // gives [5,8), [6,8) gives [5,8) and [4,11) gives null.
            if (other.End <= Start)
            {
                var shiftLength = other.Length;
                return new OffsetRange(Start - shiftLength, End - shiftLength);
            }

            if (other.Start >= End)
                return this;
            if (other.Start <= Start && other.End >= End)
                return null;
            if (other.Start <= Start)
                return new OffsetRange(other.Start, End - other.Length);
            if (other.End >= End)
                return new OffsetRange(Start, other.Start);
            var extendLength = other.End - other.Start;
            return new OffsetRange(Start, End - extendLength);
        }
    }
}
