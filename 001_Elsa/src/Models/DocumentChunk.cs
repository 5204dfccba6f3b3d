namespace Elsa.Models
{
    /// <summary>
    /// Represents a chunk of a document.
    /// </summary>
    public class DocumentChunk
    {
        /// <summary>
        /// ParaId may be null and cannot change after construction.
        /// </summary>
        public DocumentChunk(int? paraId)
        {
            ParaId = paraId;
        }

        /// <summary>
        /// ID of the paragraph.
        /// </summary>
        public int? ParaId { get; }
    }
}
