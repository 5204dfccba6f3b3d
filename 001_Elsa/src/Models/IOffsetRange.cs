/*
 * A range given by integer Start and End offsets.
 */
namespace Elsa.Models;

public interface IOffsetRange
{
    int Start { get; }
    int End { get; }
}
