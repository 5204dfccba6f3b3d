// Stands in for Microsoft.Office.Interop.Word: the document's tracked insertions (w:ins, with author and
// date) kept over its text, written back into the package's runs; its revisions (those insertions and the
// tracked deletions, w:del), accepted into the text; and Range.InsertXML (Word's flat-OPC XML put in place
// of a range).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>A tracked insertion: who inserted the text of its span, and when.</summary>
    internal sealed class RevisionData
    {
        public string Author;
        public DateTime? Date;
        public Span Span;
    }

    /// <summary>The document's revisions: its tracked insertions and deletions, in the order of the text.</summary>
    internal sealed class RevisionsClass : Revisions
    {
        private readonly DocumentModel _model;

        public RevisionsClass(DocumentModel model) => _model = model;

        private List<RevisionClass> Items =>
            _model.Insertions.Where(i => i.Span.End > i.Span.Start).Select(i => new RevisionClass(_model, WdRevisionType.wdRevisionInsert, i.Span))
                .Concat(_model.Deleted.Where(d => d.End > d.Start).Select(d => new RevisionClass(_model, WdRevisionType.wdRevisionDelete, d)))
                .OrderBy(r => r.Span.Start).ToList();

        public int Count => Items.Count;

        public void AcceptAll()
        {
            foreach (var revision in Items) revision.Accept();
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    /// <summary>A tracked insertion or deletion over its span of the text.</summary>
    internal sealed class RevisionClass : Revision
    {
        private readonly DocumentModel _model;

        public RevisionClass(DocumentModel model, WdRevisionType type, Span span)
        {
            _model = model;
            Type = type;
            Span = span;
        }

        public WdRevisionType Type { get; }

        public Span Span { get; }

        /// <summary>An inserted text stays as plain text; a deleted text leaves the document.</summary>
        public void Accept()
        {
            _model.Insertions.RemoveAll(i => i.Span == Span);
            if (_model.Deleted.Remove(Span)) _model.Replace(Span.Start, Span.End, string.Empty);
            _model.MarkChanged();
        }
    }

    internal static class TrackedChanges
    {
        /// <summary>
        /// Wraps the runs of <paramref name="body"/> (as BodyWriter built it from <paramref name="model"/>,
        /// one paragraph per model paragraph) that lie in a tracked insertion in w:ins, splitting runs at
        /// the insertions' ends.
        /// </summary>
        public static void MarkInsertions(DocumentModel model, Body body)
        {
            var insertions = model.Insertions.Where(i => i.Span.End > i.Span.Start).ToList();
            if (insertions.Count == 0) return;
            int nextId = body.Descendants<DeletedRun>().Select(d => int.TryParse(d.Id?.Value, out int id) ? id : 0).DefaultIfEmpty(0).Max() + 1;

            int paragraphStart = 0;
            foreach (var paragraph in body.Descendants<W.Paragraph>().ToList())
            {
                int pos = paragraphStart;
                foreach (var run in paragraph.Descendants<Run>().ToList())
                {
                    string text = RunText(run, out bool deleted);
                    int runStart = pos;
                    pos += text.Length;
                    if (run.Parent is DeletedRun || text.Length == 0) continue;
                    var inside = insertions.Where(i => i.Span.Start < pos && i.Span.End > runStart).ToList();
                    if (inside.Count == 0) continue;

                    var cuts = new SortedSet<int> { 0, text.Length };
                    foreach (var i in inside)
                    {
                        cuts.Add(Math.Max(0, i.Span.Start - runStart));
                        cuts.Add(Math.Min(text.Length, i.Span.End - runStart));
                    }
                    var points = cuts.ToList();
                    OpenXmlElement last = run;
                    for (int k = 0; k + 1 < points.Count; k++)
                    {
                        int from = runStart + points[k];
                        var built = BuildRun(text.Substring(points[k], points[k + 1] - points[k]), deleted);
                        if (run.RunProperties != null) built.PrependChild((RunProperties)run.RunProperties.CloneNode(true));
                        OpenXmlElement piece = built;
                        var insertion = inside.FirstOrDefault(i => i.Span.Start <= from && from < i.Span.End);
                        if (insertion != null)
                        {
                            var marked = new InsertedRun { Id = (nextId++).ToString(), Author = insertion.Author };
                            if (insertion.Date.HasValue) marked.Date = insertion.Date.Value;
                            marked.Append(piece);
                            piece = marked;
                        }
                        last = run.Parent.InsertAfter(piece, last);
                    }
                    run.Remove();
                }
                paragraphStart = pos + 1;
            }
        }

        /// <summary>
        /// Puts the content of <paramref name="xml"/> (flat OPC) in place of [start, end): its text and
        /// tracked insertions. In place of the whole story, its paragraphs' properties, bookmarks and
        /// content controls and its package's other parts replace the document's. Returns the length of
        /// the text put in.
        /// </summary>
        public static int InsertXml(DocumentModel model, int start, int end, string xml)
        {
            byte[] package;
            DocumentModel source;
            try
            {
                using (var stream = new MemoryStream())
                {
                    using (WordprocessingDocument.FromFlatOpcString(xml ?? string.Empty, stream, true)) { }
                    package = stream.ToArray();
                }
                source = DocumentFile.ReadDocx(package);
            }
            catch (Exception e) when (e is XmlException || e is OpenXmlPackageException || e is InvalidDataException)
            {
                throw Errors.Fail("XML markup cannot be inserted in the specified location.");
            }

            bool whole = start == 0 && end == model.Length;
            string text = source.Text.Substring(0, source.Text.Length - 1);
            model.Insertions.RemoveAll(i => i.Span.Start >= start && i.Span.End <= end);
            if (whole)
            {
                model.Bookmarks.Clear();
                model.Controls.Clear();
            }
            model.Replace(start, end, text);

            foreach (var insertion in source.Insertions)
                model.Insertions.Add(new RevisionData { Author = insertion.Author, Date = insertion.Date, Span = model.Track(start + insertion.Span.Start, start + insertion.Span.End) });
            if (whole)
            {
                for (int i = 0; i < source.Paragraphs.Count && i < model.Paragraphs.Count; i++)
                {
                    model.Paragraphs[i].ParaId = source.Paragraphs[i].ParaId;
                    model.Paragraphs[i].NumId = source.Paragraphs[i].NumId;
                    model.Paragraphs[i].Level = source.Paragraphs[i].Level;
                }
                foreach (var bookmark in source.Bookmarks)
                    model.Bookmarks.Add(new BookmarkData { Name = bookmark.Name, Span = model.Track(bookmark.Span.Start, bookmark.Span.End) });
                foreach (var control in source.Controls)
                    model.Controls.Add(new ControlData { Title = control.Title, Span = model.Track(control.Span.Start, control.Span.End) });
                model.SourcePackage = package;
            }
            model.MarkChanged();
            return text.Length;
        }

        /// <summary>The run's text as the document model holds it: tabs as '\t', breaks as '\v'.</summary>
        private static string RunText(Run run, out bool deleted)
        {
            var text = new StringBuilder();
            deleted = false;
            foreach (var child in run.ChildElements)
            {
                switch (child)
                {
                    case W.Text t:
                        text.Append(t.Text);
                        break;
                    case W.DeletedText t:
                        text.Append(t.Text);
                        deleted = true;
                        break;
                    case TabChar _:
                        text.Append('\t');
                        break;
                    case Break _:
                    case CarriageReturn _:
                        text.Append('\v');
                        break;
                }
            }
            return text.ToString();
        }

        private static Run BuildRun(string text, bool deleted)
        {
            var run = new Run();
            var piece = new StringBuilder();
            void Flush()
            {
                if (piece.Length == 0) return;
                if (deleted) run.Append(new W.DeletedText(piece.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                else run.Append(new W.Text(piece.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                piece.Clear();
            }
            foreach (char c in text)
            {
                if (c == '\t') { Flush(); run.Append(new TabChar()); }
                else if (c == '\v') { Flush(); run.Append(new Break()); }
                else piece.Append(c);
            }
            Flush();
            return run;
        }
    }
}
