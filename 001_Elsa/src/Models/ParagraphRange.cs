namespace Elsa.Models;

/// <summary>
/// A span of text addressed by paragraph, as the task-pane pages send it in select and batch
/// replace messages. No member of it is read by the add-in yet.
/// </summary>
public class ParagraphRange
{
}
