/*
 * Wraps the Lint results from the proto's Lints field, giving an empty list when the proto section
 * is null.
 */
namespace Elsa.Services.LintService;

public class NgWordOutput
{
    public NgWordOutput(List<Lint> ngWords = default)
    {
        NgWords = ngWords ?? [];
    }

    public List<Lint> NgWords { get; set; }

    public static NgWordOutput FromProto(Protos.NorsadexLinter.CheckOutput.Types.NgWordOutput ProtoOutput, Func<int, string> paragraphResolver)
    {
        if (ProtoOutput == null)
            return new NgWordOutput { NgWords = [] };

        // Each lint's span is resolved with the shared paragraphResolver.
        var ngWords = ProtoOutput.Lints.Select(w => Lint.FromProto(w, paragraphResolver)).ToList();
        return new NgWordOutput { NgWords = ngWords };
    }
}
