namespace Elsa.Protos.NorsadexLinter;

/// <summary>
/// Linter wire message: a span in one paragraph (block), offsets counted in Unicode scalar
/// values. Read by Services/LintService/Span.FromProto.
/// </summary>
public class Span
{
    public uint Block { get; set; }

    public uint Start { get; set; }

    public uint End { get; set; }
}
