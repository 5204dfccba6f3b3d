/*
 * One text and the spans where it occurs within an Inconsistency, with offsets converted through
 * Span.FromProto.
 */
namespace Elsa.Services.LintService;

public class InconsistentItem
{
    /// <summary>
    /// Null text becomes empty and null spans an empty list, so neither is null right after
    /// construction.
    /// </summary>
    public InconsistentItem(string text, List<Span> spans)
    {
        Text = text ?? string.Empty;
        Spans = spans ?? [];
    }

    public string Text { get; set; }

    public List<Span> Spans { get; set; }

    public static InconsistentItem FromProto(Protos.NorsadexLinter.CheckOutput.Types.InconsistentItem ProtoInconsistentItem, Func<int, string> paragraphResolver)
    {
        if (ProtoInconsistentItem == null)
        {
            throw new ArgumentNullException(nameof(ProtoInconsistentItem));
        }

        var spans = ProtoInconsistentItem.Spans.Select(s => Services.LintService.Span.FromProto(s, paragraphResolver)).ToList();
        return new InconsistentItem(ProtoInconsistentItem.Text ?? string.Empty, spans);
    }
}
