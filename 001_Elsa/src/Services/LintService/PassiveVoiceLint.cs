/*
 * Holds one read-only lint hit: the word, a message and its Span.
 */
namespace Elsa.Services.LintService;

public class PassiveVoiceLint(string word, string message, Span span)
{
    public string Word { get; } = word;
    public string Message { get; } = message;
    public Span Span { get; } = span;
}
