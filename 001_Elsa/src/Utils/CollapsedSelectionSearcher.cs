using Elsa.Lib;

namespace Elsa.Utils;

/// <summary>
/// Finds the entry under a collapsed selection (a caret position) among entries sorted once by
/// their ranges.
/// </summary>
public static class CollapsedSelectionSearcher
{
    /// <summary>
    /// Returns a new list ordered by start, then by end, as FindContaining expects.
    /// </summary>
    public static List<OffsetRangeSelectionEntry<T>> SortEntries<T>(IEnumerable<OffsetRangeSelectionEntry<T>> entries)
    {
        return entries.OrderBy(e => e.Start).ThenBy(e => e.End).ToList();
    }

    /// <summary>
    /// Returns the entry whose range holds position (start included, end excluded, as in
    /// OffsetRange.Contains), or null. sortedEntries must come from SortEntries and not overlap.
    /// </summary>
    public static OffsetRangeSelectionEntry<T>? FindContaining<T>(IReadOnlyList<OffsetRangeSelectionEntry<T>> sortedEntries, int position)
    {
        return BinarySearch.FindRange(sortedEntries, position, e => e.Start, e => e.End);
    }
}
