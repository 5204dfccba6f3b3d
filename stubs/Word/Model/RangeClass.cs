// Stands in for Microsoft.Office.Interop.Word: ranges over the document's character offsets, and the
// collections reached from a document or range (paragraphs, characters, bookmarks, content controls,
// custom XML parts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
    internal sealed partial class RangeClass : Range
    {
        private readonly DocumentClass _document;
        private readonly Span _span;

        public RangeClass(DocumentClass document, int start, int end)
        {
            _document = document;
            _span = document.Model.Track(start, end);
        }

        private DocumentModel Model => _document.Model;

        public int Start => _span.Start;

        public int End => _span.End;

        public string Text
        {
            get => Model.Text.Substring(_span.Start, _span.End - _span.Start);
            set
            {
                int start = _span.Start;
                string text = value ?? string.Empty;
                Model.Replace(start, _span.End, text);
                _span.Start = start;
                _span.End = start + text.Length;
            }
        }

        public Characters Characters => new CharactersClass(_document, _span.Start, _span.End);

        /// <summary>Every paragraph the range touches (the one holding it when the range is empty).</summary>
        public Paragraphs Paragraphs
        {
            get
            {
                int first = Model.IndexAt(_span.Start);
                int last = _span.End > _span.Start ? Model.IndexAt(_span.End - 1) : first;
                return new ParagraphsClass(_document, Model.Paragraphs.GetRange(first, last - first + 1));
            }
        }

        public ListFormat ListFormat => new ListFormatClass(Model.ListInfo(Model.IndexAt(_span.Start)));

        /// <summary>The document holds the main text story only.</summary>
        public WdStoryType StoryType => WdStoryType.wdMainTextStory;

        public void Select() => _document.Window.SelectionSet(_span.Start, _span.End);

        public void SetRange(int Start, int End)
        {
            int length = Model.Length;
            if (Start < 0 || End < 0 || Start > length || End > length) throw Errors.OutOfRange();
            _span.Start = Math.Min(Start, End);
            _span.End = Math.Max(Start, End);
        }

        public void Collapse(ref object Direction)
        {
            bool toEnd = !Errors.IsMissing(Direction) && Convert.ToInt32(Direction) == (int)WdCollapseDirection.wdCollapseEnd;
            if (toEnd) _span.Start = _span.End;
            else _span.End = _span.Start;
        }

        /// <summary>
        /// Puts Word's flat-OPC XML in place of the range (TrackedChanges.InsertXml); the range then holds
        /// what was put in. No XSL transform is applied here.
        /// </summary>
        public void InsertXML(string XML, ref object Transform)
        {
            if (!Errors.IsMissing(Transform)) throw Errors.Fail("This Word applies no XSL transform.");
            int start = _span.Start;
            int length = TrackedChanges.InsertXml(Model, start, _span.End, XML);
            _span.Start = start;
            _span.End = start + length;
        }

        /// <summary>
        /// Replaces the range with the text of a file (.docx, HTML or plain text); with a bookmark name as
        /// <paramref name="Range"/>, only that bookmark's text of a .docx.
        /// </summary>
        public void InsertFile(string FileName, ref object Range, ref object ConfirmConversions, ref object Link, ref object Attachment)
        {
            if (!System.IO.File.Exists(FileName)) throw Errors.Fail($"Word can't find the file {FileName}.");
            var source = DocumentFile.Read(FileName);
            string text = source.Text;
            if (Range is string bookmark && bookmark.Length > 0)
            {
                var found = source.Bookmarks.FirstOrDefault(b => b.Name == bookmark) ?? throw Errors.Fail($"No bookmark {bookmark} in {FileName}.");
                text = text.Substring(found.Span.Start, found.Span.End - found.Span.Start);
            }
            else
            {
                text = text.Substring(0, text.Length - 1);
            }
            this.Text = text;
        }
    }

    internal sealed class ParagraphsClass : Paragraphs
    {
        private readonly DocumentClass _document;
        private readonly List<ParagraphData> _paragraphs;

        public ParagraphsClass(DocumentClass document, List<ParagraphData> paragraphs)
        {
            _document = document;
            _paragraphs = paragraphs;
        }

        public int Count => _paragraphs.Count;

        /// <summary>One-based, as in Word.</summary>
        [IndexerName("_Default")]
        public Paragraph this[int Index] =>
            Index >= 1 && Index <= _paragraphs.Count ? new ParagraphClass(_document, _paragraphs[Index - 1]) : throw Errors.OutOfRange();
    }

    internal sealed class ParagraphClass : Paragraph
    {
        private readonly DocumentClass _document;
        private readonly ParagraphData _data;

        public ParagraphClass(DocumentClass document, ParagraphData data)
        {
            _document = document;
            _data = data;
        }

        /// <summary>The paragraph's text with its mark.</summary>
        public Range Range
        {
            get
            {
                int index = _document.Model.Paragraphs.IndexOf(_data);
                if (index < 0) throw Errors.Deleted();
                int start = _document.Model.StartOf(index);
                return new RangeClass(_document, start, start + _data.Text.Length + 1);
            }
        }

        public int ParaID => _data.ParaId;
    }

    internal sealed class ListFormatClass : ListFormat
    {
        public ListFormatClass((WdListType type, int level, int value, string text) info)
        {
            ListType = info.type;
            ListLevelNumber = info.level;
            ListValue = info.value;
            ListString = info.text;
        }

        public WdListType ListType { get; }
        public string ListString { get; }
        public int ListLevelNumber { get; }
        public int ListValue { get; }
    }

    internal sealed class CharactersClass : Characters
    {
        private readonly DocumentClass _document;
        private readonly int _start;
        private readonly int _end;

        public CharactersClass(DocumentClass document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        public int Count => _end - _start;

        [IndexerName("_Default")]
        public Range this[int Index] =>
            Index >= 1 && Index <= Count ? new RangeClass(_document, _start + Index - 1, _start + Index) : throw Errors.OutOfRange();
    }

    internal sealed class BookmarksClass : Bookmarks
    {
        private readonly DocumentClass _document;

        public BookmarksClass(DocumentClass document) => _document = document;

        private List<BookmarkData> List => _document.Model.Bookmarks;

        /// <summary>Bookmarks are listed in alphabetical order, as Word lists them.</summary>
        private List<BookmarkData> Sorted => List.OrderBy(b => b.Name, StringComparer.OrdinalIgnoreCase).ToList();

        public int Count => List.Count;

        [IndexerName("_Default")]
        public Bookmark this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    var found = List.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
                    return found != null ? new BookmarkClass(_document, found) : throw Errors.Fail($"The bookmark {name} does not exist.");
                }
                int i = Convert.ToInt32(Index);
                var sorted = Sorted;
                return i >= 1 && i <= sorted.Count ? new BookmarkClass(_document, sorted[i - 1]) : throw Errors.OutOfRange();
            }
        }

        public bool Exists(string Name) => List.Any(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase));

        public Bookmark Item(ref object Index) => this[Index];

        /// <summary>Adds a bookmark over the range (the selection when none is given); an existing one of that name moves.</summary>
        public Bookmark Add(string Name, ref object Range)
        {
            if (string.IsNullOrEmpty(Name) || Name.Length > 40 || !char.IsLetter(Name[0]) || Name.Any(c => !char.IsLetterOrDigit(c) && c != '_'))
                throw Errors.Fail("Bad bookmark name.");
            Range range = Errors.IsMissing(Range) ? _document.Window.Selection.Range : (Range)Range;
            List.RemoveAll(b => string.Equals(b.Name, Name, StringComparison.OrdinalIgnoreCase));
            var data = new BookmarkData { Name = Name, Span = _document.Model.Track(range.Start, range.End) };
            List.Add(data);
            _document.Model.MarkChanged();
            return new BookmarkClass(_document, data);
        }

        public IEnumerator GetEnumerator() => Sorted.Select(b => new BookmarkClass(_document, b)).GetEnumerator();
    }

    internal sealed class BookmarkClass : Bookmark
    {
        private readonly DocumentClass _document;
        private readonly BookmarkData _data;

        public BookmarkClass(DocumentClass document, BookmarkData data)
        {
            _document = document;
            _data = data;
        }

        public string Name => _data.Name;

        public Range Range => new RangeClass(_document, _data.Span.Start, _data.Span.End);
    }

    internal sealed class ContentControlsClass : ContentControls
    {
        private readonly DocumentClass _document;

        public ContentControlsClass(DocumentClass document) => _document = document;

        public IEnumerator GetEnumerator() =>
            _document.Model.Controls.OrderBy(c => c.Span.Start).Select(c => (ContentControl)new ContentControlClass(_document, c)).ToList().GetEnumerator();
    }

    internal sealed class ContentControlClass : ContentControl
    {
        private readonly DocumentClass _document;
        private readonly ControlData _data;

        public ContentControlClass(DocumentClass document, ControlData data)
        {
            _document = document;
            _data = data;
        }

        public string Title => _data.Title;

        public Range Range => new RangeClass(_document, _data.Span.Start, _data.Span.End);
    }

    /// <summary>The empty notes and fields collections of a document that holds none.</summary>
    internal sealed partial class NoNotes : Footnotes, Endnotes, Fields
    {
        public int Count => 0;

        Footnote Footnotes.this[int Index] => throw Errors.OutOfRange();

        Endnote Endnotes.this[int Index] => throw Errors.OutOfRange();

        Field Fields.this[int Index] => throw Errors.OutOfRange();
    }

    /// <summary>A document's custom XML parts, or those of one namespace (a snapshot taken by SelectByNamespace).</summary>
    internal sealed class CustomXmlPartsClass : Microsoft.Office.Core.CustomXMLParts
    {
        private readonly DocumentModel _model;
        private readonly string _namespace;

        public CustomXmlPartsClass(DocumentModel model, string ns)
        {
            _model = model;
            _namespace = ns;
            Parts = _model.CustomXml.Select((xml, i) => new CustomXmlPartClass(_model, xml))
                .Where(p => ns == null || p.NamespaceUri == ns).ToList();
        }

        private List<CustomXmlPartClass> Parts { get; }

        public int Count => Parts.Count;

        public Microsoft.Office.Core.CustomXMLPart this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                return i >= 1 && i <= Parts.Count ? Parts[i - 1] : throw Errors.OutOfRange();
            }
        }

        /// <summary>Adds a part holding this XML (it must be well formed).</summary>
        public Microsoft.Office.Core.CustomXMLPart Add(string XML = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(XML)) XDocument.Parse(XML);
            }
            catch (System.Xml.XmlException ex)
            {
                throw Errors.Fail("The XML is not well formed: " + ex.Message);
            }
            _model.CustomXml.Add(XML ?? string.Empty);
            _model.MarkChanged();
            var part = new CustomXmlPartClass(_model, XML ?? string.Empty);
            if (_namespace == null || part.NamespaceUri == _namespace) Parts.Add(part);
            return part;
        }

        public Microsoft.Office.Core.CustomXMLParts SelectByNamespace(string NamespaceURI) => new CustomXmlPartsClass(_model, NamespaceURI ?? string.Empty);
    }

    internal sealed class CustomXmlPartClass : Microsoft.Office.Core.CustomXMLPart
    {
        private readonly DocumentModel _model;
        private bool _deleted;

        public CustomXmlPartClass(DocumentModel model, string xml)
        {
            _model = model;
            XML = xml;
        }

        public string XML { get; }

        /// <summary>The namespace of the root element.</summary>
        public string NamespaceUri
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(XML) ? string.Empty : XDocument.Parse(XML).Root?.Name.NamespaceName ?? string.Empty;
                }
                catch (System.Xml.XmlException)
                {
                    return string.Empty;
                }
            }
        }

        public void Delete()
        {
            if (_deleted) throw Errors.Deleted();
            int index = _model.CustomXml.IndexOf(XML);
            if (index < 0) throw Errors.Deleted();
            _model.CustomXml.RemoveAt(index);
            _deleted = true;
            _model.MarkChanged();
        }
    }
}
