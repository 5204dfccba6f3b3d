using System.Collections.Generic;
using System.Linq;

namespace Elsa.Models;

/// <summary>
/// One span of text that may be cut into several OffsetRange pieces, for example by deleted
/// revisions lying inside it. The list is stored as given and its pieces may be replaced in place.
/// </summary>
public class SplittedOffsetRange
{
    public SplittedOffsetRange(List<OffsetRange> ranges)
    {
        Ranges = ranges;
    }

    public List<OffsetRange> Ranges { get; set; }

    /// <summary>
    /// The smallest start of the pieces; 0 when there are none.
    /// </summary>
    public int WholeStart => Ranges.Count == 0 ? 0 : Ranges.Min(r => r.Start);

    /// <summary>
    /// The largest end of the pieces; 0 when there are none.
    /// </summary>
    public int WholeEnd => Ranges.Count == 0 ? 0 : Ranges.Max(r => r.End);

    /// <summary>
    /// Lists every piece in order, such as "[3,7),[9,12)", so two values with the same pieces give
    /// the same string.
    /// </summary>
    public override string ToString()
    {
        return string.Join(",", Ranges.Select(r => "[" + r.Start + "," + r.End + ")"));
    }
}
