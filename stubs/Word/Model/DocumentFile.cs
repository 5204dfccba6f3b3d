// Stands in for Microsoft.Office.Interop.Word: how the in-memory document is read from and written to
// files (.docx through DocumentFormat.OpenXml, anything else as plain text) and turned into Word's
// flat-OPC XML (Document.WordOpenXML).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    internal static class DocumentFile
    {
        public static bool IsDocx(string path) =>
            string.Equals(System.IO.Path.GetExtension(path), ".docx", StringComparison.OrdinalIgnoreCase);

        public static DocumentModel Read(string path)
        {
            // Only the .docx extension is parsed as a package. Every other file, .docm, .dotx,
            // .rtf and .doc included, is read as text here (HTML with its tags stripped), whereas
            // Word opens or converts those formats.
            if (IsDocx(path)) return ReadDocx(File.ReadAllBytes(path));
            string text = File.ReadAllText(path);
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
            if (ext == ".htm" || ext == ".html") text = HtmlToText(text);
            return FromText(text);
        }

        public static DocumentModel FromText(string text)
        {
            var model = new DocumentModel();
            string[] lines = text.Replace("\r\n", "\r").Replace('\n', '\r').TrimEnd('\r').Split('\r');
            model.Paragraphs[0].Text = lines[0];
            for (int i = 1; i < lines.Length; i++)
            {
                var p = model.NewParagraph();
                p.Text = lines[i];
                model.Paragraphs.Add(p);
            }
            return model;
        }

        /// <summary>The text of an HTML file: tags dropped, block ends and line breaks as paragraph marks.</summary>
        private static string HtmlToText(string html)
        {
            html = Regex.Replace(html, @"<!--.*?-->|<(script|style)\b.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"\s*[\r\n]+\s*", " ");
            html = Regex.Replace(html, @"<br\s*/?>|</(p|div|li|h[1-6]|tr)\s*>", "\r", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, @"<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(html).Trim(' ');
        }

        public static DocumentModel ReadDocx(byte[] bytes)
        {
            var model = new DocumentModel { SourcePackage = bytes };
            model.Paragraphs.Clear();
            using (var stream = new MemoryStream(bytes, false))
            using (var package = WordprocessingDocument.Open(stream, false))
            {
                var main = package.MainDocumentPart;
                var reader = new BodyReader(model);
                if (main?.Document?.Body != null) reader.Walk(main.Document.Body);
                if (main != null)
                {
                    foreach (var part in main.CustomXmlParts)
                    {
                        using (var partStream = part.GetStream(FileMode.Open, FileAccess.Read))
                        using (var partReader = new StreamReader(partStream))
                        {
                            model.CustomXml.Add(partReader.ReadToEnd());
                        }
                    }
                }
            }
            if (model.Paragraphs.Count == 0) model.Paragraphs.Add(model.NewParagraph());
            return model;
        }

        private sealed class BodyReader
        {
            private readonly DocumentModel _model;
            private readonly StringBuilder _all = new StringBuilder();
            private readonly Dictionary<string, (string name, int start)> _openBookmarks = new Dictionary<string, (string, int)>();
            private StringBuilder _paragraph;
            private FormatData _format;
            private bool _deleted;

            public BodyReader(DocumentModel model) => _model = model;

            private int Offset => _all.Length + (_paragraph?.Length ?? 0);

            /// <summary>Adds text to the paragraph, as deleted text inside a deleted run.</summary>
            private void Append(string text)
            {
                if (_paragraph == null || string.IsNullOrEmpty(text)) return;
                int start = Offset;
                _paragraph.Append(text);
                if (_deleted) _model.Deleted.Add(_model.Track(start, Offset));
            }

            public void Walk(OpenXmlElement element)
            {
                switch (element)
                {
                    case W.Paragraph p:
                        var data = _model.NewParagraph();
                        if (p.ParagraphId?.Value is string hex && int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out int id))
                            data.ParaId = id;
                        var numbering = p.ParagraphProperties?.NumberingProperties;
                        if (numbering?.NumberingId?.Val != null)
                        {
                            data.NumId = numbering.NumberingId.Val.Value;
                            data.Level = numbering.NumberingLevelReference?.Val?.Value ?? 0;
                        }
                        _paragraph = new StringBuilder();
                        _format = data.Format;
                        foreach (var child in p.ChildElements) Walk(child);
                        data.Text = _paragraph.ToString();
                        _all.Append(_paragraph).Append('\r');
                        _paragraph = null;
                        _model.Paragraphs.Add(data);
                        return;
                    case W.Text t:
                        Append(t.Text);
                        return;
                    case RunProperties properties when _format != null:
                        // Formatting is kept per paragraph: it takes the fonts and size its runs set, a later run's over an earlier's.
                        var fonts = properties.RunFonts;
                        _format.FontName = fonts?.Ascii?.Value ?? fonts?.HighAnsi?.Value ?? _format.FontName;
                        _format.FontNameFarEast = fonts?.EastAsia?.Value ?? _format.FontNameFarEast;
                        if (float.TryParse(properties.FontSize?.Val?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float halfPoints))
                            _format.FontSize = halfPoints / 2;
                        return;
                    case W.DeletedText t:
                        Append(t.Text);
                        return;
                    case DeletedRun deletedRun:
                        bool outer = _deleted;
                        _deleted = true;
                        foreach (var child in deletedRun.ChildElements) Walk(child);
                        _deleted = outer;
                        return;
                    case TabChar _:
                        Append("\t");
                        return;
                    case Break _:
                    case CarriageReturn _:
                        // Page and column breaks also become \v in this stub, while Word shows a
                        // page break as \f. They therefore come back as plain line breaks on save.
                        Append("\v");
                        return;
                    case InsertedRun inserted:
                        int insertedFrom = Offset;
                        foreach (var child in inserted.ChildElements) Walk(child);
                        if (Offset > insertedFrom)
                            _model.Insertions.Add(new RevisionData { Author = inserted.Author?.Value ?? string.Empty, Date = inserted.Date?.Value, Span = _model.Track(insertedFrom, Offset) });
                        return;
                    case BookmarkStart start when start.Id?.Value != null:
                        _openBookmarks[start.Id.Value] = (start.Name?.Value ?? string.Empty, Offset);
                        return;
                    case BookmarkEnd end when end.Id?.Value != null:
                        if (_openBookmarks.TryGetValue(end.Id.Value, out var open) && open.name.Length > 0 && !open.name.StartsWith("_GoBack", StringComparison.Ordinal))
                            _model.Bookmarks.Add(new BookmarkData { Name = open.name, Span = _model.Track(open.start, Offset) });
                        _openBookmarks.Remove(end.Id.Value);
                        return;
                    case SdtElement sdt:
                        string title = sdt.SdtProperties?.GetFirstChild<SdtAlias>()?.Val?.Value ?? string.Empty;
                        string gallery = sdt.SdtProperties?.GetFirstChild<SdtContentDocPartObject>()?.GetFirstChild<DocPartGallery>()?.Val?.Value;
                        int from = Offset;
                        foreach (var child in sdt.ChildElements) Walk(child);
                        int to = Offset;
                        // A block control ends before the mark of its last paragraph.
                        if (_paragraph == null && to > from) to--;
                        _model.Controls.Add(new ControlData { Title = title, Gallery = gallery, Span = _model.Track(from, to) });
                        return;
                    case FieldCode _:
                    case Drawing _:
                    case W.Picture _:
                    case AlternateContent _:
                        // Not in the main story's text.
                        return;
                    default:
                        foreach (var child in element.ChildElements) Walk(child);
                        return;
                }
            }
        }

        public static void Write(DocumentModel model, string path)
        {
            if (IsDocx(path))
            {
                File.WriteAllBytes(path, ToDocx(model));
                return;
            }
            // Any name but .docx is saved as UTF-8 plain text, one line per paragraph, so all
            // formatting is dropped. Word would write the format the name asks for.
            File.WriteAllText(path, string.Join("\r\n", model.Paragraphs.Select(p => p.Text)) + "\r\n", new UTF8Encoding(false));
        }

        /// <summary>The document as a Word package (the source package's parts kept, its body and custom XML rewritten).</summary>
        public static byte[] ToDocx(DocumentModel model)
        {
            using (var stream = new MemoryStream())
            {
                if (model.SourcePackage != null) stream.Write(model.SourcePackage, 0, model.SourcePackage.Length);
                using (var package = model.SourcePackage != null
                    ? WordprocessingDocument.Open(stream, true)
                    : WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
                {
                    var main = package.MainDocumentPart ?? package.AddMainDocumentPart();
                    if (main.Document == null) main.Document = new W.Document();
                    var section = main.Document.Body?.Elements<SectionProperties>().LastOrDefault()?.CloneNode(true);
                    // The body is rebuilt from the model alone, so whatever the model does not
                    // hold is lost on save. That includes bold, italic, tables (their paragraphs
                    // come back as plain ones), pictures and field codes, all of which Word keeps.
                    var body = new BodyWriter(model).Build();
                    TrackedChanges.MarkInsertions(model, body);
                    if (section != null) body.Append(section);
                    main.Document.Body = body;
                    if (main.Document.LookupNamespace("w14") == null)
                        main.Document.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
                    main.Document.Save();

                    main.DeleteParts(main.CustomXmlParts.ToList());
                    foreach (string xml in model.CustomXml)
                    {
                        var part = main.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                        using (var partStream = part.GetStream(FileMode.Create, FileAccess.Write))
                        {
                            var bytes = Encoding.UTF8.GetBytes(xml);
                            partStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>Word's flat-OPC XML of the document (one XML string holding every part of the package).</summary>
        public static string ToFlatOpc(DocumentModel model)
        {
            using (var stream = new MemoryStream(ToDocx(model)))
            using (var package = WordprocessingDocument.Open(stream, false))
            {
                return package.ToFlatOpcString();
            }
        }

        /// <summary>Builds the body: paragraphs with their runs, bookmarks and content controls.</summary>
        private sealed class BodyWriter
        {
            private readonly DocumentModel _model;
            private readonly List<int> _starts = new List<int>();
            private int _revisionId;

            public BodyWriter(DocumentModel model)
            {
                _model = model;
                int pos = 0;
                foreach (var p in model.Paragraphs)
                {
                    _starts.Add(pos);
                    pos += p.Text.Length + 1;
                }
            }

            /// <summary>The paragraph a position belongs to when writing (a paragraph's mark position is its end).</summary>
            private int ParagraphOf(int pos)
            {
                for (int i = _starts.Count - 1; i >= 0; i--)
                    if (pos >= _starts[i]) return i;
                return 0;
            }

            public Body Build()
            {
                var body = new Body();
                var inline = _model.Controls.Where(c => ParagraphOf(c.Span.Start) == ParagraphOf(c.Span.End)).ToList();
                var blocks = _model.Controls.Except(inline).OrderBy(c => c.Span.Start).ToList();
                int bookmarkId = 0;
                var ids = _model.Bookmarks.ToDictionary(b => b, b => (bookmarkId++).ToString());

                SdtBlock block = null;
                ControlData blockControl = null;
                int blockLast = -1;
                for (int i = 0; i < _model.Paragraphs.Count; i++)
                {
                    if (block == null)
                    {
                        blockControl = blocks.FirstOrDefault(c => ParagraphOf(c.Span.Start) == i);
                        if (blockControl != null)
                        {
                            block = new SdtBlock(Properties(blockControl), new SdtContentBlock());
                            blockLast = ParagraphOf(blockControl.Span.End);
                            body.Append(block);
                        }
                    }
                    var paragraph = BuildParagraph(i, inline, ids);
                    if (block != null) block.GetFirstChild<SdtContentBlock>().Append(paragraph);
                    else body.Append(paragraph);
                    if (block != null && i >= blockLast) block = null;
                }
                return body;
            }

            private static SdtProperties Properties(ControlData control)
            {
                // Only the title and the gallery go back into a control. Its tag, locking and
                // placeholder are dropped, unlike Word, which keeps them.
                var properties = new SdtProperties(new SdtAlias { Val = control.Title });
                if (control.Gallery != null)
                    properties.Append(new SdtContentDocPartObject(new DocPartGallery { Val = control.Gallery }, new DocPartUnique()));
                return properties;
            }

            private W.Paragraph BuildParagraph(int index, List<ControlData> inline, Dictionary<BookmarkData, string> ids)
            {
                var data = _model.Paragraphs[index];
                var paragraph = new W.Paragraph { ParagraphId = data.ParaId.ToString("X8") };
                if (data.NumId != 0)
                {
                    paragraph.Append(new ParagraphProperties(new NumberingProperties(
                        new NumberingLevelReference { Val = data.Level }, new NumberingId { Val = data.NumId })));
                }
                int start = _starts[index];
                int end = start + data.Text.Length;
                bool Here(int pos) => ParagraphOf(pos) == index;

                var cuts = new SortedSet<int> { start, end };
                foreach (var b in _model.Bookmarks)
                {
                    if (Here(b.Span.Start)) cuts.Add(Math.Min(b.Span.Start, end));
                    if (Here(b.Span.End)) cuts.Add(Math.Min(b.Span.End, end));
                }
                var deleted = _model.Deleted.Where(d => d.End > d.Start && d.End > start && d.Start < end).ToList();
                foreach (var d in deleted)
                {
                    cuts.Add(Math.Max(d.Start, start));
                    cuts.Add(Math.Min(d.End, end));
                }
                var controls = inline.Where(c => Here(c.Span.Start)).OrderBy(c => c.Span.Start).ToList();
                foreach (var c in controls)
                {
                    cuts.Add(Math.Min(c.Span.Start, end));
                    cuts.Add(Math.Min(c.Span.End, end));
                }

                OpenXmlCompositeElement target = paragraph;
                ControlData open = null;
                var points = cuts.ToList();
                for (int k = 0; k < points.Count; k++)
                {
                    int pos = points[k];
                    foreach (var b in _model.Bookmarks.Where(b => Here(b.Span.End) && Math.Min(b.Span.End, end) == pos && b.Span.End > b.Span.Start))
                        target.Append(new BookmarkEnd { Id = ids[b] });
                    if (open != null && Math.Min(open.Span.End, end) == pos)
                    {
                        target = paragraph;
                        open = null;
                    }
                    foreach (var b in _model.Bookmarks.Where(b => Here(b.Span.Start) && Math.Min(b.Span.Start, end) == pos))
                    {
                        target.Append(new BookmarkStart { Id = ids[b], Name = b.Name });
                        if (b.Span.End == b.Span.Start) target.Append(new BookmarkEnd { Id = ids[b] });
                    }
                    if (open == null)
                    {
                        var next = controls.FirstOrDefault(c => Math.Min(c.Span.Start, end) == pos);
                        if (next != null)
                        {
                            controls.Remove(next);
                            var content = new SdtContentRun();
                            paragraph.Append(new SdtRun(Properties(next), content));
                            target = content;
                            open = next;
                            if (Math.Min(next.Span.End, end) == pos)
                            {
                                target = paragraph;
                                open = null;
                            }
                        }
                    }
                    if (k + 1 < points.Count)
                        AppendRuns(target, data.Text.Substring(pos - start, points[k + 1] - pos), deleted.Any(d => d.Start <= pos && pos < d.End) ? (++_revisionId).ToString() : null, _model.Shown(data));
                }
                return paragraph;
            }

            /// <summary>
            /// Appends the text as a run carrying the fonts and size its paragraph shows; with a revision
            /// id, as a deleted run (w:del).
            /// </summary>
            private static void AppendRuns(OpenXmlCompositeElement target, string text, string revisionId, FormatData shown)
            {
                if (text.Length == 0) return;
                var properties = new RunProperties(new RunFonts { Ascii = shown.FontName, HighAnsi = shown.FontName, EastAsia = shown.FontNameFarEast });
                if (shown.FontSize.HasValue) properties.Append(new FontSize { Val = ((int)Math.Round(shown.FontSize.Value * 2)).ToString() });
                var run = new Run(properties);
                var piece = new StringBuilder();
                void Flush()
                {
                    if (piece.Length == 0) return;
                    if (revisionId != null) run.Append(new W.DeletedText(piece.ToString()) { Space = SpaceProcessingModeValues.Preserve });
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
                // Every deleted run is written with the author "Word" and no date. The author and
                // date Word kept for the deletion are lost.
                if (revisionId != null) target.Append(new DeletedRun(run) { Id = revisionId, Author = "Word" });
                else target.Append(run);
            }
        }
    }
}
