/*
 * Text and span of the referee side of a Definition, converted from protobuf; text defaults to
 * empty and the span is required.
 */
namespace Elsa.Services.LintService;

public class Referee
{
    public Referee(string text, Span span)
    {
        Text = text ?? string.Empty;
        Span = span ?? throw new ArgumentNullException(nameof(span));
    }

    public string Text { get; set; }
    public Span Span { get; set; }

    public static Referee FromProto(Protos.NorsadexLinter.CheckOutput.Types.ReferenceResolverOutput.Types.Definition.Types.Referee Referee, Func<int, string> paragraphResolver)
    {
        if (Referee == null)
        {
            throw new ArgumentNullException(nameof(Referee));
        }

        // The span's offsets are converted against the paragraph that its block number selects.
        return new Referee(Referee.Text ?? string.Empty, Services.LintService.Span.FromProto(Referee.Span, paragraphResolver));
    }
}
