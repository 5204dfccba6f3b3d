namespace Elsa.Models;

/// <summary>
/// Points at the virtual paragraph that holds an anchor.
/// </summary>
public class VirtualParagraphReference
{
    /// <summary>
    /// The paragraph's start offset in the document; null while it is not known.
    /// </summary>
    public int? Start { get; set; }
}
