/*
 * Model of one reference definition: a referrer, its referee, and the spans where each occurs,
 * built from protobuf through nested FromProto calls.
 */
namespace Elsa.Services.LintService;

public class Definition
{
    /// <summary>
    /// Referrer and referee are required and throw on null; null occurrence lists become empty
    /// lists.
    /// </summary>
    public Definition(Referrer referrer, Referee referee, List<Span> referrerOccurrence, List<Span> refereeOccurrence)
    {
        Referrer = referrer ?? throw new ArgumentNullException(nameof(referrer));
        Referee = referee ?? throw new ArgumentNullException(nameof(referee));
        ReferrerOccurrence = referrerOccurrence ?? [];
        RefereeOccurrence = refereeOccurrence ?? [];
    }

    public Referrer Referrer { get; set; }
    public Referee Referee { get; set; }
    public List<Span> ReferrerOccurrence { get; set; }
    public List<Span> RefereeOccurrence { get; set; }

    public static Definition FromProto(Protos.NorsadexLinter.CheckOutput.Types.ReferenceResolverOutput.Types.Definition ProtoDefinition, Func<int, string> paragraphResolver)
    {
        if (ProtoDefinition == null)
        {
            throw new ArgumentNullException(nameof(ProtoDefinition));
        }

        // Both parts and all occurrence spans go through the caller's paragraphResolver, so their
        // offsets are converted against the paragraph each span names.
        var referrer = Services.LintService.Referrer.FromProto(ProtoDefinition.Referrer, paragraphResolver);
        var referee = Services.LintService.Referee.FromProto(ProtoDefinition.Referee, paragraphResolver);

        // ToList converts the occurrences eagerly, so any resolver or conversion failure surfaces
        // here rather than later.
        var referrerOccurrences = ProtoDefinition.ReferrerOccurrence.Select(o => Span.FromProto(o, paragraphResolver)).ToList();
        var refereeOccurrences = ProtoDefinition.RefereeOccurrence.Select(o => Span.FromProto(o, paragraphResolver)).ToList();

        return new Definition(referrer, referee, referrerOccurrences, refereeOccurrences);
    }
}
