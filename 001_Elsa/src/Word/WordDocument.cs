namespace Elsa.Word
{
    /// <summary>
    /// IDocument over a Word document.
    /// </summary>
    public sealed class WordDocument : IDocument
    {
        private readonly Microsoft.Office.Interop.Word.Document _document;

        public WordDocument(Microsoft.Office.Interop.Word.Document document)
        {
            _document = document ?? throw new System.ArgumentNullException(nameof(document));
        }

        public Microsoft.Office.Interop.Word.Range Range(int start, int end)
        {
            // Document.Range takes its offsets by reference, as Word's object model does.
            object rangeStart = start;
            object rangeEnd = end;
            return _document.Range(ref rangeStart, ref rangeEnd);
        }
    }
}
