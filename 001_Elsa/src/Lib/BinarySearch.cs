/*
 * Binary search over a caller-sorted list, steered by a comparer that returns negative when the
 * target lies after an item, positive when it lies before, and zero on a match; the range variants
 * build that comparer from start and end selectors, and the Find variants return the item or null
 * instead of an index or -1.
 */
#nullable enable

using System;
using System.Collections.Generic;

namespace Elsa.Lib;

public static class BinarySearch
{
    public static int FindIndex<T>(IReadOnlyList<T> list, Func<T, int> comparer)
    {
        if (list == null) throw new ArgumentNullException(nameof(list));
        if (comparer == null) throw new ArgumentNullException(nameof(comparer));

        var left = 0;
        var right = list.Count - 1;
        while (left <= right)
        {
            // Halving the gap keeps left + right from overflowing; left 0 and right 9 give mid 4.
            var mid = left + ((right - left) >> 1);
            var diff = comparer(list[mid]);
            if (diff < 0)
            {
                left = mid + 1;
            }
            else if (diff > 0)
            {
                right = mid - 1;
            }
            else
            {
                return mid;
            }
        }

        // Also reached at once for an empty list, where right starts at -1.
        return -1;
    }

    public static T? Find<T>(IReadOnlyList<T> list, Func<T, int> comparer) where T : class
    {
        var foundIndex = FindIndex(list, comparer);
        if (foundIndex < 0) return null;
        return list[foundIndex];
    }

    public static int FindRangeIndex<T>(IReadOnlyList<T> list, int offset, Func<T, int> getStart, Func<T, int> getEnd)
    {
        if (list == null) throw new ArgumentNullException(nameof(list));
        if (getStart == null) throw new ArgumentNullException(nameof(getStart));
        if (getEnd == null) throw new ArgumentNullException(nameof(getEnd));

        return FindIndex(list, item =>
        {
            var start = getStart(item);
            var end = getEnd(item);
            // Spans are half-open: for an item spanning 10 to 20, offset 10 matches and offset 20
            // searches right.
            if (offset < start) return 1;
            if (offset >= end) return -1;
            return 0;
        });
    }

    public static T? FindRange<T>(IReadOnlyList<T> list, int offset, Func<T, int> getStart, Func<T, int> getEnd) where T : class
    {
        var foundIndex = FindRangeIndex(list, offset, getStart, getEnd);
        if (foundIndex < 0) return null;
        return list[foundIndex];
    }
}
