using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elsa.Extensions;
using Elsa.Overlay;
using Elsa.Word;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Services
{
    /// <summary>
    ///     Document-level decoration manager that displays decorations
    ///     (like left borders and block highlights) directly in the Word document.
    /// </summary>
    public class DirectDecorationManager
    {
        private readonly Elsa.Word.IDocument _document;
        private readonly List<DecorationRange> _decorations = new();
        /// <summary>
        /// Guards _decorations. Every public method takes it and raises DecorationsChanged while
        /// still holding it, so handlers run inside the lock. Monitor is re-entrant, so a handler
        /// may call GetDecorations on the same thread. Another thread blocks until the handler
        /// returns.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Document _wordDocument;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DirectDecorationManager" /> class.
        /// </summary>
        /// <param name="document">The Elsa document wrapper.</param>
        /// <param name="wordDocument">The Word Interop document instance.</param>
        public DirectDecorationManager(Elsa.Word.IDocument document, Document wordDocument)
        {
            // Both are required; a null fails here instead of at the first Word call.
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _wordDocument = wordDocument ?? throw new ArgumentNullException(nameof(wordDocument));
        }

        /// <summary>
        ///     Event raised when decorations change.
        /// </summary>
        public event EventHandler? DecorationsChanged;

        /// <summary>
        ///     Adds a left border decoration to a range of paragraphs.
        /// </summary>
        /// <param name="startParagraphIndex">The starting paragraph index.</param>
        /// <param name="endParagraphIndex">The ending paragraph index (exclusive).</param>
        /// <param name="borderColor">The border color.</param>
        public void AddLeftBorderDecoration(int startParagraphIndex, int endParagraphIndex, Color borderColor)
        {
            lock (_lock)
            {
                var paragraphs = _wordDocument.Paragraphs;
                var totalParagraphs = paragraphs.Count;

                // Word's Paragraphs collection is 1-based. A start past the last paragraph adds
                // nothing and raises no event; e.g. with 5 paragraphs, start 6 returns.
                if (totalParagraphs < startParagraphIndex)
                {
                    return;
                }

                var startParagraph = paragraphs[startParagraphIndex];
                // The end index is exclusive: the range stops where that paragraph starts, so 2..4
                // covers paragraphs 2 and 3. An end past the count runs to the end of the last
                // paragraph.
                var endOffset = endParagraphIndex <= totalParagraphs
                    ? paragraphs[endParagraphIndex].Range.Start
                    : paragraphs[totalParagraphs].Range.End;

                var wordRange = _document.Range(startParagraph.Range.Start, endOffset);

                // The helper never raises the event, so it is raised once here.
                AddLeftBorderDecorationToRange(wordRange, borderColor);

                DecorationsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Adds a left border decoration to a specific range.
        /// </summary>
        /// <param name="range">The character offset range.</param>
        /// <param name="borderColor">The border color.</param>
        public void AddLeftBorderDecoration(Models.OffsetRange range, Color borderColor)
        {
            lock (_lock)
            {
                // Offsets are Word character positions and are not checked against the document
                // length.
                var wordRange = _document.Range(range.Start, range.End);
                var renderParam = new RenderParam(OverlayStyle.LeftBorder, borderColor);

                var decoration = new DecorationRange(
                    wordRange,
                    null,
                    new System.Collections.Generic.List<RenderParam> { renderParam },
                    hitRects: null);

                // Duplicates are kept; adding the same range twice stores two entries, and
                // RemoveDecoration drops both.
                _decorations.Add(decoration);

                // Trigger re-render to show the decoration
                DecorationsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Adds a left border decoration to a Word range without raising the change event.
        /// </summary>
        /// <param name="range">The Word range.</param>
        /// <param name="borderColor">The border color.</param>
        private void AddLeftBorderDecorationToRange(Microsoft.Office.Interop.Word.Range range, Color borderColor)
        {
            // Runs inside the caller's lock and touches _decorations, so it must only be called
            // with _lock held.
            try
            {
                var renderParam = new RenderParam(OverlayStyle.LeftBorder, borderColor);

                var decoration = new DecorationRange(
                    range,
                    null,
                    new System.Collections.Generic.List<RenderParam> { renderParam },
                    hitRects: null);

                _decorations.Add(decoration);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Adds a left border decoration to a specific range with specified content width.
        /// </summary>
        /// <param name="range">The character offset range.</param>
        /// <param name="borderColor">The border color.</param>
        /// <param name="contentWidth">The content area width in points.</param>
        public void AddLeftBorderDecorationWithWidth(Models.OffsetRange range, Color borderColor, float contentWidth)
        {
            lock (_lock)
            {
                var wordRange = _document.Range(range.Start, range.End);
                // Only this method sets ContentWidth, in points; the other add methods leave its
                // default.
                var renderParam = new RenderParam(OverlayStyle.LeftBorder, borderColor)
                {
                    ContentWidth = contentWidth  // Use the passed content width
                };

                var decoration = new DecorationRange(
                    wordRange,
                    null,
                    new System.Collections.Generic.List<RenderParam> { renderParam },
                    hitRects: null);

                _decorations.Add(decoration);

                // Trigger re-render to show the decoration
                DecorationsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Adds a block highlight decoration to a range of paragraphs.
        /// </summary>
        /// <param name="startParagraphIndex">The starting paragraph index.</param>
        /// <param name="endParagraphIndex">The ending paragraph index (inclusive).</param>
        /// <param name="highlightColor">The highlight color.</param>
        public void AddBlockHighlightDecoration(int startParagraphIndex, int endParagraphIndex, Color highlightColor)
        {
            lock (_lock)
            {
                var paragraphs = _wordDocument.Paragraphs;
                var totalParagraphs = paragraphs.Count;

                if (totalParagraphs < startParagraphIndex)
                {
                    return;
                }

                var startParagraph = paragraphs[startParagraphIndex];
                // Unlike the left-border overload, the end index is inclusive: the range runs to
                // the end of that paragraph, so 2..4 covers paragraphs 2, 3 and 4.
                var endOffset = endParagraphIndex <= totalParagraphs
                    ? paragraphs[endParagraphIndex].Range.End
                    : paragraphs[totalParagraphs].Range.End;

                var wordRange = _document.Range(startParagraph.Range.Start, endOffset);

                var renderParam = new RenderParam(OverlayStyle.BlockHighlight, highlightColor);

                var decoration = new DecorationRange(
                    wordRange,
                    null,
                    new System.Collections.Generic.List<RenderParam> { renderParam },
                    hitRects: null);

                _decorations.Add(decoration);

                // Trigger re-render to show the decoration
                DecorationsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Adds a block highlight decoration to a specific range.
        /// </summary>
        /// <param name="range">The character offset range.</param>
        /// <param name="highlightColor">The highlight color.</param>
        public void AddBlockHighlightDecoration(Models.OffsetRange range, Color highlightColor)
        {
            lock (_lock)
            {
                var wordRange = _document.Range(range.Start, range.End);
                var renderParam = new RenderParam(OverlayStyle.BlockHighlight, highlightColor);

                var decoration = new DecorationRange(
                    wordRange,
                    null,
                    new System.Collections.Generic.List<RenderParam> { renderParam },
                    hitRects: null);

                _decorations.Add(decoration);

                // Trigger re-render to show the decoration
                DecorationsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the decorations that intersect with the given visible range.
        /// </summary>
        /// <param name="visibleRange">The visible range to filter by.</param>
        /// <returns>Decorations that intersect with the visible range.</returns>
        public System.Collections.Generic.List<DecorationRange> GetDecorations(Models.OffsetRange visibleRange)
        {
            lock (_lock)
            {
                // Returns before any COM range is touched when nothing is stored.
                if (_decorations.Count == 0)
                {
                    return new System.Collections.Generic.List<DecorationRange>();
                }

                var visibleStart = visibleRange.Start;
                var visibleEnd = visibleRange.End;

                // Range bounds are read through COM and can throw once the text or document is
                // gone. One failing decoration empties the whole result.
                try
                {
                    // Filter decorations that intersect with the visible range.
                    return _decorations
                        .Where(d => d.Range.Intersects(visibleStart, visibleEnd))
                        .ToList();
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // Return empty list to avoid crashing
                    return new System.Collections.Generic.List<DecorationRange>();
                }
            }
        }

        /// <summary>
        ///     Clears all decorations.
        /// </summary>
        public void ClearDecorations()
        {
            lock (_lock)
            {
                // Raises the event even when the list was already empty.
                _decorations.Clear();

                // Trigger re-render to clear the decorations
                DecorationsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Removes a decoration at the specified range.
        /// </summary>
        /// <param name="range">The character offset range to remove.</param>
        /// <returns>True if a decoration was removed, false otherwise.</returns>
        public bool RemoveDecoration(Models.OffsetRange range)
        {
            lock (_lock)
            {
                var wordRange = _document.Range(range.Start, range.End);
                // Compares the stored ranges' current bounds, which move as Word text is edited,
                // against the normalized bounds of the requested range.
                var removed = _decorations.RemoveAll(d =>
                    d.Range.Start == wordRange.Start && d.Range.End == wordRange.End);

                // The event is raised only when at least one entry was removed.
                if (removed > 0)
                {
                    DecorationsChanged?.Invoke(this, EventArgs.Empty);
                }

                return removed > 0;
            }
        }
    }
}
