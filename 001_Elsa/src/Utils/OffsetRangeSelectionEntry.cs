using Elsa.Models;

namespace Elsa.Utils;

/// <summary>
/// A value found by offset: the range it covers in the document and the value itself.
/// </summary>
public sealed record OffsetRangeSelectionEntry<T>(OffsetRange Range, T Value)
{
    public int Start => Range.Start;

    public int End => Range.End;
}
