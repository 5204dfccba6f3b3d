// Stands in for Microsoft.Office.Interop.Word: an open document, its window (a real WinForms window, so
// that the add-in's forms can be owned by its handle) and the window's selection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Word
{
    internal sealed partial class DocumentClass : Document
    {
        private readonly ApplicationClass _application;
        private readonly bool _readOnly;
        private string _fullName;
        private bool _closed;

        public DocumentClass(ApplicationClass application, DocumentModel model, string fullName, bool readOnly, bool visible)
        {
            _application = application;
            Model = model;
            _fullName = fullName;
            _readOnly = readOnly;
            Saved = true;
            Model.Changed += () => Saved = false;
            Window = new WindowClass(this, visible);
        }

        internal DocumentModel Model { get; }

        internal WindowClass Window { get; }

        internal string UntitledName { get; set; }

        internal ApplicationClass App => _application;

        private DocumentModel Live => _closed ? throw Errors.Deleted() : Model;

        public void Activate()
        {
            _ = Live;
            _application.Activate(this);
        }

        public Window ActiveWindow => _closed ? throw Errors.Deleted() : Window;

        public Application Application => _application;

        public Bookmarks Bookmarks => new BookmarksClass(this);

        public Range Content => new RangeClass(this, 0, Live.Length);

        public ContentControls ContentControls => new ContentControlsClass(this);

        public Microsoft.Office.Core.CustomXMLParts CustomXMLParts => new CustomXmlPartsClass(Live, null);

        /// <summary>The document holds the main text story only: no notes or fields.</summary>
        public Endnotes Endnotes => new NoNotes();

        public Fields Fields => new NoNotes();

        public Footnotes Footnotes => new NoNotes();

        public string FullName => _fullName ?? UntitledName;

        public string Name => _fullName != null ? System.IO.Path.GetFileName(_fullName) : UntitledName;

        public string Path => _fullName != null ? System.IO.Path.GetDirectoryName(_fullName) : string.Empty;

        public Paragraphs Paragraphs => new ParagraphsClass(this, Live.Paragraphs.ToList());

        public bool Saved { get; set; }

        /// <summary>Held for the caller only: this Word does not record edits as tracked changes.</summary>
        public bool TrackRevisions { get; set; }

        public Windows Windows => new WindowsClass(new Window[] { Window });

        public string WordOpenXML => DocumentFile.ToFlatOpc(Live);

        public Range Range(ref object Start, ref object End)
        {
            int length = Live.Length;
            int start = Errors.IsMissing(Start) ? 0 : Convert.ToInt32(Start);
            int end = Errors.IsMissing(End) ? length : Convert.ToInt32(End);
            if (start < 0 || end < 0 || start > length || end > length) throw Errors.OutOfRange();
            return new RangeClass(this, Math.Min(start, end), Math.Max(start, end));
        }

        public void Save()
        {
            _ = Live;
            // Word answers Save on an untitled or read-only document with a Save As prompt; this
            // stub throws instead.
            if (_fullName == null) throw Errors.Fail("This document has no file name yet.");
            if (_readOnly) throw Errors.Fail($"{Name} is read-only.");
            DocumentFile.Write(Model, _fullName);
            Saved = true;
        }

        /// <summary>Raises DocumentBeforeClose, saves only for wdSaveChanges (there is no one to ask), then closes.</summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (_closed) throw Errors.Deleted();
            if (!_application.BeforeClose(this)) return;
            if (!Errors.IsMissing(SaveChanges) && Convert.ToInt32(SaveChanges) == (int)WdSaveOptions.wdSaveChanges && !Saved) Save();
            _closed = true;
            Window.Close();
            _application.Closed(this);
        }
    }

    internal sealed class WindowClass : Window
    {
        private readonly DocumentClass _document;
        private readonly Form _form;
        private readonly SelectionClass _selection;

        public WindowClass(DocumentClass document, bool visible)
        {
            _document = document;
            _selection = new SelectionClass(document, document.Model.Track(0, 0));
            _form = new Form { Text = document.Name + " - Word", Width = 800, Height = 600 };
            _form.MouseClick += (_, e) =>
            {
                if (e.Button == MouseButtons.Right) document.App.BeforeRightClick(_selection);
            };
            _form.MouseDoubleClick += (_, e) => document.App.BeforeDoubleClick(_selection);
            _form.CreateControl();
            _ = _form.Handle;
            if (visible) _form.Show();
        }

        public Document Document => _document;

        public int Hwnd => _form.Handle.ToInt32();

        public Selection Selection => _selection;

        public bool Visible
        {
            get => _form.Visible;
            set => _form.Visible = value;
        }

        public void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj)
        {
            if (obj is not Range range) throw Errors.Fail("GetPoint takes a range.");
            var layout = new TextLayout(_document.Model, _form.ClientSize.Width);
            var bounds = layout.Bounds(range.Start, range.End);
            var origin = _form.PointToScreen(System.Drawing.Point.Empty);
            ScreenPixelsLeft = origin.X + bounds.Left;
            ScreenPixelsTop = origin.Y + bounds.Top;
            ScreenPixelsWidth = bounds.Width;
            ScreenPixelsHeight = bounds.Height;
        }

        public object RangeFromPoint(int x, int y)
        {
            var client = _form.PointToClient(new System.Drawing.Point(x, y));
            var offset = new TextLayout(_document.Model, _form.ClientSize.Width).OffsetAt(client.X, client.Y);
            return offset is int at ? new RangeClass(_document, at, at) : null;
        }

        internal void SelectionSet(int start, int end) => _selection.Set(start, end);

        internal void UpdateTitle() => _form.Text = _document.Name + " - Word";

        internal void Close() => _form.Dispose();
    }

    internal sealed class SelectionClass : Selection
    {
        private readonly DocumentClass _document;
        private readonly Span _span;

        public SelectionClass(DocumentClass document, Span span)
        {
            _document = document;
            _span = span;
        }

        public Document Document => _document;

        public Range Range => new RangeClass(_document, _span.Start, _span.End);

        public int Start => _span.Start;

        public int End => _span.End;

        public Paragraphs Paragraphs => new RangeClass(_document, _span.Start, _span.End).Paragraphs;

        internal void Set(int start, int end)
        {
            _span.Start = start;
            _span.End = end;
            _document.App.SelectionChanged(this);
        }
    }
}
