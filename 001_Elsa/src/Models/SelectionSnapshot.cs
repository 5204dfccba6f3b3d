namespace Elsa.Models;

/// <summary>
/// The document offsets of a Word selection, read once, so they can be handed to other threads
/// without touching Word again.
/// </summary>
public sealed record SelectionSnapshot(int Start, int End)
{
    /// <summary>
    /// True for a caret: the selection holds no text.
    /// </summary>
    public bool IsCollapsed => Start == End;

    public OffsetRange ToOffsetRange() => new(Start, End);
}
