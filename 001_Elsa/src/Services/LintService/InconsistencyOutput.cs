/*
 * List of Inconsistency entries; CheckOutput builds one each for the Unamiously and Oversight
 * results.
 */
namespace Elsa.Services.LintService;

public class InconsistencyOutput
{
    public InconsistencyOutput(List<Inconsistency> inconsistencies = default)
    {
        Inconsistencies = inconsistencies ?? [];
    }

    public List<Inconsistency> Inconsistencies { get; set; }

    public static InconsistencyOutput FromProto(Protos.NorsadexLinter.CheckOutput.Types.InconsistencyOutput ProtoOutput, Func<int, string> paragraphResolver)
    {
        // A null proto section yields an empty list rather than an exception, unlike the per-item
        // FromProto methods, which throw on null.
        if (ProtoOutput == null)
            return new InconsistencyOutput { Inconsistencies = new List<Inconsistency>() };

        var inconsistencies = ProtoOutput.Inconsistencies.Select(i => Inconsistency.FromProto(i, paragraphResolver)).ToList();
        return new InconsistencyOutput { Inconsistencies = inconsistencies };
    }
}
