/*
 * Result of reference resolution: definitions pairing a referrer with a referee, plus undefined
 * referrers, all converted against the same paragraphs.
 */
namespace Elsa.Services.LintService;

public class ReferenceResolverOutput
{
    public ReferenceResolverOutput(List<Definition> definitions = default, List<UndefinedReferrer> undefinedReferrers = default)
    {
        Definitions = definitions ?? [];
        UndefinedReferrers = undefinedReferrers ?? [];
    }

    public List<Definition> Definitions { get; set; }
    public List<UndefinedReferrer> UndefinedReferrers { get; set; }

    public static ReferenceResolverOutput FromProto(Protos.NorsadexLinter.CheckOutput.Types.ReferenceResolverOutput protoOutput, Func<int, string> paragraphResolver)
    {
        // A null proto section gives two empty lists, matching what the constructor does with null
        // arguments.
        if (protoOutput == null)
            return new ReferenceResolverOutput { Definitions = [], UndefinedReferrers = [] };

        // Every definition and undefined referrer is converted eagerly; a null element makes its
        // FromProto throw ArgumentNullException.
        var definitions = protoOutput.Definitions.Select(d => Definition.FromProto(d, paragraphResolver)).ToList();
        var undefinedReferrers = protoOutput.UndefinedReferrers.Select(d => UndefinedReferrer.FromProto(d, paragraphResolver)).ToList();
        return new ReferenceResolverOutput { Definitions = definitions, UndefinedReferrers = undefinedReferrers };
    }
}
