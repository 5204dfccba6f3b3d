/*
 * Turns the diff between two strings into remove and insert spans, then replays those edits on
 * offset ranges so the ranges follow the text from the old string into the new one. The
 * constructor runs diff_match_patch once and keeps the converted list. ApplyToOffsetRanges then
 * walks that list using OffsetRange.Shift and OffsetRange.Remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elsa.Lib;

namespace Elsa.Models
{
    public sealed class DiffRange
    {
        private readonly DiffOp _op;

        private readonly OffsetRange _range;

        public DiffRange(DiffOp op, int start, int end)
        {
            _op = op;
            _range = new OffsetRange(start, end);
        }

        public DiffRange(DiffOp op, OffsetRange range)
        {
            _op = op;
            _range = range;
        }

        public DiffOp Op => _op;

        public OffsetRange Range => _range;

        public int Start => Range.Start;

        public int End => Range.End;
    }

    public sealed class DiffRanges
    {
        private readonly IReadOnlyList<DiffRange> _items;

        public DiffRanges(string before, string after, bool cleanup = true)
        {
            // A timeout of zero makes diff_main search for the full diff instead of giving up
            // early with a coarser one.
            var diffMatchPatch = new diff_match_patch
            {
                Diff_Timeout = 0
            };
            var diff = diffMatchPatch.diff_main(before, after, true);
            if (cleanup)
                diffMatchPatch.diff_cleanupSemanticLossless(diff);
            _items = ConvertDiffRange(diff);
        }

        public IReadOnlyList<DiffRange> Items => _items;

        /// <summary>
        /// Offsets count positions in the before string: equal and deleted text advance start,
        /// inserted text does not. For "abc" to "axc", the diff equal a, delete b, insert x, equal
        /// c gives Remove [1,2) then Insert [2,3).
        /// </summary>
        private static List<DiffRange> ConvertDiffRange(IList<Diff> diff)
        {
            var ranges = new List<DiffRange>();
            var start = 0;

            foreach (var op in diff)
            {
                var length = op.text.Length;
                switch (op.operation)
                {
                    case Operation.EQUAL:
                        start += length;
                        break;
                    case Operation.DELETE:
                        ranges.Add(new DiffRange(DiffOp.Remove, new OffsetRange(start, start + length)));
                        start += length;
                        break;
                    case Operation.INSERT:
                        ranges.Add(new DiffRange(DiffOp.Insert, new OffsetRange(start, start + length)));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return ranges;
        }

        public List<OffsetRange> ApplyToOffsetRanges(IList<OffsetRange> ranges)
        {
            var result = ranges.ToList();
            // Edits are applied from the one ending last back to the first, so no applied edit has
            // yet moved the before-string offsets of the edits still waiting.
            foreach (var dr in Items.OrderByDescending((DiffRange x) => x.End))
                switch (dr.Op)
                {
                    case DiffOp.Insert:
                        result = result.Select(r => r.Shift(dr.Range)).ToList();
                        break;
                    case DiffOp.Remove:
                        // A range that a removal covers entirely comes back null and is dropped,
                        // so the result can hold fewer ranges than the input.
                        result = result.Select(r => r.Remove(dr.Range))
                            .SelectMany(r => r.HasValue ? new[] { r.Value } : Array.Empty<OffsetRange>())
                            .ToList();
                        break;
                }

            return result;
        }
    }
}
