namespace Elsa.Word
{
    /// <summary>
    /// The document the virtual paragraphs, anchors and decorations are taken from: gives Word
    /// ranges by character offset.
    /// </summary>
    public interface IDocument
    {
        /// <summary>
        /// The Word range between two character offsets of the main story.
        /// </summary>
        Microsoft.Office.Interop.Word.Range Range(int start, int end);
    }
}
