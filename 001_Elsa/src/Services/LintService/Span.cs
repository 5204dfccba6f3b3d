/*
 * Location inside one paragraph: Block indexes the paragraph list, and Start and End come from
 * USVOffsetConverter.ToUtf16Offset applied to the proto offsets and that paragraph's text.
 */
using Elsa.Utils;

namespace Elsa.Services.LintService;

public class Span
{
    public int Block { get; set; }

    public int Start { get; set; }
    public int End { get; set; }

    public static Span FromProto(Protos.NorsadexLinter.Span ProtoSpan, Func<int, string> paragraphResolver)
    {
        var paragraph = paragraphResolver((int)ProtoSpan.Block);
        return new Span
        {
            Block = (int)ProtoSpan.Block,
            Start = USVOffsetConverter.ToUtf16Offset(paragraph, (int)ProtoSpan.Start),
            End = USVOffsetConverter.ToUtf16Offset(paragraph, (int)ProtoSpan.End)
        };
    }

    public bool StrictlyIncludes(Span other)
    {
        // True only within the same block when other lies inside this span without matching both
        // ends; e.g. 3..10 includes 5..10 but not 3..10.
        return Block == other.Block && Start <= other.Start && other.End <= End && !(Start == other.Start && End == other.End);
    }
}
