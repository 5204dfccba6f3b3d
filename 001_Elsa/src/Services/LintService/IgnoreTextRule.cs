/*
 * Holds a range as a start (line, start offset) tuple and an end (line, end offset) tuple, plus a
 * Text string; nothing validates these values.
 */
namespace Elsa.Services.LintService;

public class IgnoreTextRule
{
    private string _text;

    public IgnoreTextRule((int Line, int StartOffset) From, (int Line, int EndOffset) To, string Text)
    {
        this.From = From;
        this.To = To;
        this.Text = Text;
    }

    public (int Line, int StartOffset) From { get; set; }
    public (int Line, int EndOffset) To { get; set; }
    public string Text
    {
        get => _text;
        set => _text = value;
    }
}
