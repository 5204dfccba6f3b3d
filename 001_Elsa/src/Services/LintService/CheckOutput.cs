/*
 * Top-level lint result that converts a protobuf check output into four model parts, all resolved
 * against the same paragraph list.
 */
namespace Elsa.Services.LintService;

public class CheckOutput
{
    /// <summary>
    /// Any null part becomes an empty output, so callers can read all four properties without null
    /// checks.
    /// </summary>
    public CheckOutput(NgWordOutput ngWord, InconsistencyOutput unamiously, InconsistencyOutput oversight, ReferenceResolverOutput referenceResolver)
    {
        NgWord = ngWord ?? new NgWordOutput();
        Unamiously = unamiously ?? new InconsistencyOutput();
        Oversight = oversight ?? new InconsistencyOutput();
        ReferenceResolver = referenceResolver ?? new ReferenceResolverOutput();
    }

    public NgWordOutput NgWord { get; set; }
    public InconsistencyOutput Unamiously { get; set; }
    public InconsistencyOutput Oversight { get; set; }
    public ReferenceResolverOutput ReferenceResolver { get; set; }

    public static CheckOutput FromProto(Protos.NorsadexLinter.CheckOutput outputProto, List<string> paragraphs)
    {
        // Maps a span's block number to paragraphs[block]; a block outside the list makes List
        // indexing throw ArgumentOutOfRangeException during conversion.
        Func<int, string> paragraphResolver = block => paragraphs[block];

        var ngWord = NgWordOutput.FromProto(outputProto.NgWord, paragraphResolver);
        var unamiously = InconsistencyOutput.FromProto(outputProto.Unamiously, paragraphResolver);
        var oversight = InconsistencyOutput.FromProto(outputProto.Oversight, paragraphResolver);
        var referenceResolver = ReferenceResolverOutput.FromProto(outputProto.ReferenceResolver, paragraphResolver);
        return new CheckOutput(ngWord, unamiously, oversight, referenceResolver);

    }
}
