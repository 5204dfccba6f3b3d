/*
 * Holds one read-only suggestion: the original text, its suggested replacement, a message and a
 * Span location, all set at construction.
 */
namespace Elsa.Services.LintService;

public class LawNameLintSuggestion(string original, string suggestion, string message, Span span)
{
    public string Original { get; } = original;
    public string Suggestion { get; } = suggestion;
    public string Message { get; } = message;
    public Span Span { get; } = span;
}
