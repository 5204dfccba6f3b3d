namespace Elsa.Extensions;

using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Offset tests on Word ranges.
/// </summary>
public static class WordRangeExtensions
{
    /// <summary>
    /// True when the range and [start, end) share a character, as OffsetRange.Intersects: ranges
    /// that only touch at an end do not intersect. Reads Start and End through COM.
    /// </summary>
    public static bool Intersects(this Word.Range range, int start, int end)
    {
        var rangeStart = range.Start;
        var rangeEnd = range.End;
        return rangeStart < end && start < rangeEnd;
    }
}
