// Stands in for Word's page layout, as far as Window.GetPoint and Window.RangeFromPoint read it:
// the document's text laid out in the window's client area in fixed cells (CharWidth by LineHeight
// pixels), each paragraph on a new line, lines wrapped at the client width.
using System;
using System.Drawing;

namespace Microsoft.Office.Interop.Word
{
    internal sealed class TextLayout
    {
        public const int CharWidth = 8;
        public const int LineHeight = 16;

        private readonly DocumentModel _model;
        private readonly int _columns;

        public TextLayout(DocumentModel model, int clientWidth)
        {
            _model = model;
            _columns = Math.Max(1, clientWidth / CharWidth);
        }

        /// <summary>Line and column of a character offset (the paragraph mark takes a cell too).</summary>
        public (int Line, int Column) Place(int offset)
        {
            int line = 0, start = 0;
            foreach (var paragraph in _model.Paragraphs)
            {
                int length = paragraph.Text.Length + 1;
                if (offset < start + length)
                {
                    int column = offset - start;
                    return (line + column / _columns, column % _columns);
                }
                line += (length - 1) / _columns + 1;
                start += length;
            }
            return (line, 0);
        }

        /// <summary>The client rectangle bounding the characters [start, end); one cell wide when collapsed.</summary>
        public Rectangle Bounds(int start, int end)
        {
            var first = Place(start);
            var last = Place(Math.Max(start, end - 1));
            if (first.Line == last.Line)
                return new Rectangle(first.Column * CharWidth, first.Line * LineHeight, (Math.Max(last.Column - first.Column, 0) + 1) * CharWidth, LineHeight);
            return new Rectangle(0, first.Line * LineHeight, _columns * CharWidth, (last.Line - first.Line + 1) * LineHeight);
        }

        /// <summary>The offset of the character in the cell at the client point, null off the text.</summary>
        public int? OffsetAt(int x, int y)
        {
            if (x < 0 || y < 0) return null;
            int targetLine = y / LineHeight, column = Math.Min(x / CharWidth, _columns - 1);
            int line = 0, start = 0;
            foreach (var paragraph in _model.Paragraphs)
            {
                int length = paragraph.Text.Length + 1;
                int lines = (length - 1) / _columns + 1;
                if (targetLine < line + lines)
                    return start + Math.Min((targetLine - line) * _columns + column, length - 1);
                line += lines;
                start += length;
            }
            return null;
        }
    }
}
