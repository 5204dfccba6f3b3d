/*
 * One lint result with a name, span, severity level and message, converted from a protobuf
 * LintResult; NgWordOutput holds a list of these.
 */
namespace Elsa.Services.LintService;

public class Lint
{
    public Lint(string name, Span span, Protos.NorsadexLinter.CheckOutput.Types.LintResult.Types.Level level, string message)
    {
        Name = name ?? string.Empty;
        // A span is required; name and message default to empty strings.
        Span = span ?? throw new ArgumentNullException(nameof(span));
        Level = level;
        Message = message ?? string.Empty;
    }

    public string Name { get; set; }
    public Span Span { get; set; }
    public Protos.NorsadexLinter.CheckOutput.Types.LintResult.Types.Level Level { get; set; }
    public string Message { get; set; }

    public static Lint FromProto(Protos.NorsadexLinter.CheckOutput.Types.LintResult ProtoLint, Func<int, string> paragraphResolver)
    {
        if (ProtoLint == null)
        {
            throw new ArgumentNullException(nameof(ProtoLint));
        }

        // Checked before conversion because Span.FromProto reads the span's Block directly; the
        // exception's parameter name is "Span".
        if (ProtoLint.Span is null)
        {
            throw new ArgumentNullException(nameof(ProtoLint.Span));
        }

        var name = ProtoLint.Name ?? string.Empty;
        var span = Services.LintService.Span.FromProto(ProtoLint.Span, paragraphResolver);
        // The level stays the protobuf enum type, with no mapping to another type.
        var level = ProtoLint.Level;
        var message = ProtoLint.Message ?? string.Empty;

        return new Lint(name, span, level, message);
    }
}
