/*
 * Text and span of one entry in ReferenceResolverOutput.UndefinedReferrers, converted from
 * protobuf like Referrer but with no referee attached.
 */
namespace Elsa.Services.LintService;

public class UndefinedReferrer
{
    public UndefinedReferrer(string text, Span span)
    {
        Text = text ?? string.Empty;
        // The span is required and throws on null; a null text becomes empty.
        Span = span ?? throw new ArgumentNullException(nameof(span));
    }

    public string Text { get; set; }
    public Span Span { get; set; }

    public static UndefinedReferrer FromProto(Protos.NorsadexLinter.CheckOutput.Types.ReferenceResolverOutput.Types.UndefinedReferrer protoReferrer, Func<int, string> paragraphResolver)
    {
        if (protoReferrer == null)
        {
            throw new ArgumentNullException(nameof(protoReferrer));
        }

        return new UndefinedReferrer(protoReferrer.Text ?? string.Empty, Services.LintService.Span.FromProto(protoReferrer.Span, paragraphResolver));
    }
}
