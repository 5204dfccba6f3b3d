namespace Elsa.WordExtensions
{
    /// <summary>
    /// Word operations on the add-in's document (WordExtensions).
    /// </summary>
    public interface IWordExtensions
    {
        /// <summary>
        /// Inserts HTML at the selection. paragraphIndex is zero-based; replaceContent replaces the
        /// selected text instead of inserting after it.
        /// </summary>
        void InsertHtml(int paragraphIndex, string html, bool replaceContent = true);
    }
}
