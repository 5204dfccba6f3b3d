// Stands in for Microsoft.Office.Interop.Word: the in-memory document behind the Word interfaces. Its text
// is Word's main story: paragraphs, each ended by a paragraph mark '\r', addressed by character offsets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A paragraph's text (without its mark) and the properties kept with it.</summary>
    internal sealed partial class ParagraphData
    {
        public string Text = string.Empty;
        public int ParaId;
        /// <summary>The list the paragraph is numbered in, 0 for none.</summary>
        public int NumId;
        /// <summary>Zero-based list level.</summary>
        public int Level;
    }

    /// <summary>Two offsets that move with the text when the document is edited.</summary>
    internal sealed class Span
    {
        public int Start;
        public int End;

        public Span(int start, int end)
        {
            Start = start;
            End = end;
        }
    }

    internal sealed class BookmarkData
    {
        public string Name;
        public Span Span;
    }

    internal sealed class ControlData
    {
        public string Title;
        public Span Span;
        /// <summary>The building-block gallery of the control ("Table of Contents" around a table of contents), or null.</summary>
        public string Gallery;
    }

    internal sealed partial class DocumentModel
    {
        private static readonly Random IdSource = new Random();
        private readonly List<WeakReference<Span>> _spans = new List<WeakReference<Span>>();

        public readonly List<ParagraphData> Paragraphs = new List<ParagraphData>();
        public readonly List<BookmarkData> Bookmarks = new List<BookmarkData>();
        public readonly List<ControlData> Controls = new List<ControlData>();
        /// <summary>The text deleted with change tracking on: still in the text, as Word shows it, until accepted.</summary>
        public readonly List<Span> Deleted = new List<Span>();
        public readonly List<string> CustomXml = new List<string>();

        /// <summary>The .docx this document was read from, kept so that saving keeps its styles and settings.</summary>
        public byte[] SourcePackage;

        /// <summary>The tracked insertions (w:ins) of the text, with their author and date.</summary>
        public readonly List<RevisionData> Insertions = new List<RevisionData>();

        /// <summary>Raised after every change of text, bookmarks or custom XML.</summary>
        public event Action Changed;

        public DocumentModel()
        {
            Paragraphs.Add(NewParagraph());
        }

        public ParagraphData NewParagraph(ParagraphData like = null)
        {
            int id;
            lock (IdSource) { id = IdSource.Next(1, int.MaxValue); }
            return new ParagraphData { ParaId = id, NumId = like?.NumId ?? 0, Level = like?.Level ?? 0, Format = like?.Format.Copy() ?? new FormatData() };
        }

        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var p in Paragraphs) sb.Append(p.Text).Append('\r');
                return sb.ToString();
            }
        }

        public int Length => Paragraphs.Sum(p => p.Text.Length + 1);

        /// <summary>Offset of the first character of paragraph <paramref name="index"/>.</summary>
        public int StartOf(int index)
        {
            int pos = 0;
            for (int i = 0; i < index; i++) pos += Paragraphs[i].Text.Length + 1;
            return pos;
        }

        /// <summary>Index of the paragraph holding the character at <paramref name="pos"/> (its mark included).</summary>
        public int IndexAt(int pos)
        {
            int start = 0;
            for (int i = 0; i < Paragraphs.Count; i++)
            {
                int next = start + Paragraphs[i].Text.Length + 1;
                if (pos < next) return i;
                start = next;
            }
            return Paragraphs.Count - 1;
        }

        /// <summary>A span that follows the edits from now on (for as long as it is referenced).</summary>
        public Span Track(int start, int end)
        {
            var span = new Span(start, end);
            _spans.Add(new WeakReference<Span>(span));
            return span;
        }

        public void MarkChanged() => Changed?.Invoke();

        /// <summary>
        /// Replaces the characters in [start, end) with <paramref name="text"/> ('\r' starts a new paragraph)
        /// and moves every tracked span. The last paragraph mark can't be deleted.
        /// </summary>
        public void Replace(int start, int end, string text)
        {
            text ??= string.Empty;
            int length = Length;
            start = Math.Max(0, Math.Min(start, length));
            end = Math.Max(start, Math.Min(end, length));

            string full = Text;
            int first = IndexAt(Math.Min(start, length - 1));
            int last = IndexAt(Math.Max(start, Math.Min(end - 1, length - 1)));
            int regionStart = StartOf(first);
            int regionEnd = StartOf(last) + Paragraphs[last].Text.Length + 1;
            // When the deletion takes the mark of the last touched paragraph, the next one joins the region.
            if (end == regionEnd && end > start && last + 1 < Paragraphs.Count)
            {
                last++;
                regionEnd += Paragraphs[last].Text.Length + 1;
            }

            string region = full.Substring(regionStart, start - regionStart) + text + full.Substring(end, regionEnd - end);
            if (!region.EndsWith("\r", StringComparison.Ordinal)) region += "\r";
            string[] pieces = region.Substring(0, region.Length - 1).Split('\r');

            // The last piece ends with the surviving mark, so it keeps that paragraph (its id and list);
            // the paragraphs made before it take the list of the first touched paragraph.
            var replacement = new List<ParagraphData>();
            for (int i = 0; i < pieces.Length - 1; i++)
            {
                var p = NewParagraph(Paragraphs[first]);
                p.Text = pieces[i];
                replacement.Add(p);
            }
            var kept = Paragraphs[last];
            kept.Text = pieces[pieces.Length - 1];
            replacement.Add(kept);
            Paragraphs.RemoveRange(first, last - first + 1);
            Paragraphs.InsertRange(first, replacement);

            int newLength = Length;
            int delta = newLength - length;
            _spans.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var weak in _spans)
            {
                if (!weak.TryGetTarget(out var span)) continue;
                span.Start = Move(span.Start, start, end, delta, true);
                span.End = Math.Max(span.Start, Move(span.End, start, end, delta, false));
                span.Start = Math.Min(span.Start, newLength);
                span.End = Math.Min(span.End, newLength);
            }
            MarkChanged();
        }

        private static int Move(int pos, int start, int end, int delta, bool isStart)
        {
            if (pos < start || (!isStart && pos == start)) return pos;
            if (pos >= end) return pos + delta;
            return start;
        }

        /// <summary>List type, level, value and string of the paragraph at <paramref name="index"/>.</summary>
        public (WdListType type, int level, int value, string text) ListInfo(int index)
        {
            var target = Paragraphs[index];
            if (target.NumId == 0) return (WdListType.wdListNoNumbering, 1, 0, string.Empty);
            var counters = new Dictionary<int, int[]>();
            int value = 0;
            for (int i = 0; i <= index; i++)
            {
                var p = Paragraphs[i];
                if (p.NumId == 0) continue;
                if (!counters.TryGetValue(p.NumId, out var levels)) counters[p.NumId] = levels = new int[9];
                int level = Math.Max(0, Math.Min(8, p.Level));
                levels[level]++;
                for (int deeper = level + 1; deeper < levels.Length; deeper++) levels[deeper] = 0;
                value = levels[level];
            }
            return (WdListType.wdListSimpleNumbering, target.Level + 1, value, value + ".");
        }
    }
}
