namespace Elsa.Models;

/// <summary>
/// A span of text addressed by paragraph, as the task-pane pages send it in select and batch
/// replace messages: the zero-based index of the paragraph in the document, and the half-open span
/// [Start, End) of offsets counted from that paragraph's first character.
/// </summary>
public class ParagraphRange
{
    public int ParagraphIndex { get; set; }

    public int Start { get; set; }

    public int End { get; set; }
}
