/*
 * Text and span of the referrer side of a Definition, converted from protobuf with the span's
 * offsets resolved against its paragraph.
 */
namespace Elsa.Services.LintService;

public class Referrer
{
    public Referrer(string text, Span span)
    {
        Text = text ?? string.Empty;
        // The span is required; a null text is stored as empty.
        Span = span ?? throw new ArgumentNullException(nameof(span));
    }

    public string Text { get; set; }
    public Span Span { get; set; }

    public static Referrer FromProto(Protos.NorsadexLinter.CheckOutput.Types.ReferenceResolverOutput.Types.Definition.Types.Referrer Referrer, Func<int, string> paragraphResolver)
    {
        if (Referrer == null)
        {
            throw new ArgumentNullException(nameof(Referrer));
        }

        return new Referrer(Referrer.Text ?? string.Empty, Span.FromProto(Referrer.Span, paragraphResolver));
    }
}
