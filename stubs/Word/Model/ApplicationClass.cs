// Stands in for Microsoft.Office.Interop.Word: Word's application object (what `new Application()` creates),
// its document list and windows, and the application events it raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>Word: the open documents, the active one, the selection, and the application events.</summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class ApplicationClass : Application, Documents
    {
        internal readonly List<DocumentClass> OpenDocuments = new List<DocumentClass>();
        private readonly UndoRecordClass _undoRecord = new UndoRecordClass();
        private readonly WebOptionsClass _webOptions = new WebOptionsClass();
        private DocumentClass _active;
        private int _untitled;

        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_WindowBeforeRightClickEventHandler WindowBeforeRightClick;
        public event ApplicationEvents4_WindowBeforeDoubleClickEventHandler WindowBeforeDoubleClick;

        public Document ActiveDocument => _active ?? throw Errors.NoDocument();

        public Window ActiveWindow => (_active ?? throw Errors.NoDocument()).ActiveWindow;

        public Selection Selection => ActiveWindow.Selection;

        /// <summary>Saving and printing happen at once here, so nothing is ever pending in the background.</summary>
        public int BackgroundPrintingStatus => 0;

        public int BackgroundSavingStatus => 0;

        public Microsoft.Office.Core.CommandBars CommandBars { get; } = new CommandBarsClass();

        public DefaultWebOptions DefaultWebOptions() => _webOptions;

        public Documents Documents => this;

        int Documents.Count => OpenDocuments.Count;

        public FontNames FontNames => new FontNamesClass();

        /// <summary>The folder Word runs from: here, the program's folder.</summary>
        public string Path => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar);

        public UndoRecord UndoRecord => _undoRecord;

        /// <summary>The Word version this stand-in behaves as.</summary>
        public string Version => "16.0";

        public Windows Windows => new WindowsClass(OpenDocuments.Select(d => (Window)d.Window));

        /// <summary>Closes every document (saving them only for wdSaveChanges: there is no one to ask).</summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            foreach (var document in OpenDocuments.ToList()) document.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
        }

        Document Documents.Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
            ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate, ref object Revert,
            ref object WritePasswordDocument, ref object WritePasswordTemplate, ref object Format, ref object Encoding,
            ref object Visible, ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog,
            ref object XMLTransform)
        {
            // Only FileName, ReadOnly and Visible are used; the other arguments, such as
            // PasswordDocument, Format and Encoding, are ignored in this stub, while Word applies
            // them.
            if (!(FileName is string name) || name.Length == 0) throw Errors.Fail("Documents.Open needs a file name.");
            string path = System.IO.Path.GetFullPath(name);
            var already = OpenDocuments.FirstOrDefault(d => string.Equals(d.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (already != null)
            {
                already.Activate();
                return already;
            }
            if (!System.IO.File.Exists(path)) throw Errors.Fail($"Word can't find the file {path}.");
            DocumentModel model;
            try
            {
                model = DocumentFile.Read(path);
            }
            catch (Exception ex) when (!(ex is COMException))
            {
                throw Errors.Fail($"Word can't read {path}: {ex.Message}");
            }
            var document = new DocumentClass(this, model, path, Flag(ReadOnly, false), Flag(Visible, true));
            return Added(document);
        }

        Document Documents.Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            DocumentModel model = Template is string template && template.Length > 0
                ? DocumentFile.Read(System.IO.Path.GetFullPath(template))
                : new DocumentModel();
            model.SourcePackage = null;
            var document = new DocumentClass(this, model, null, false, Flag(Visible, true)) { UntitledName = "Document" + (++_untitled) };
            return Added(document);
        }

        private DocumentClass Added(DocumentClass document)
        {
            OpenDocuments.Add(document);
            document.Window.UpdateTitle();
            _active = document;
            DocumentOpen?.Invoke(document);
            DocumentChange?.Invoke();
            return document;
        }

        internal void Activate(DocumentClass document)
        {
            if (_active == document) return;
            _active = document;
            DocumentChange?.Invoke();
        }

        /// <summary>Raises DocumentBeforeClose; false when a handler cancelled the close.</summary>
        internal bool BeforeClose(DocumentClass document)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke(document, ref cancel);
            return !cancel;
        }

        internal void Closed(DocumentClass document)
        {
            OpenDocuments.Remove(document);
            if (_active == document) _active = OpenDocuments.LastOrDefault();
            DocumentChange?.Invoke();
        }

        internal void SelectionChanged(Selection selection) => WindowSelectionChange?.Invoke(selection);

        internal void BeforeRightClick(Selection selection)
        {
            bool cancel = false;
            // The cancel flag goes unread because this stub has no context menu to suppress. In
            // Word, a handler that sets it stops Word's own menu.
            WindowBeforeRightClick?.Invoke(selection, ref cancel);
        }

        internal void BeforeDoubleClick(Selection selection)
        {
            bool cancel = false;
            // As with right-click, cancel goes unread here, whereas Word would skip its default
            // double-click action.
            WindowBeforeDoubleClick?.Invoke(selection, ref cancel);
        }

        internal static bool Flag(object value, bool otherwise) => value is bool flag ? flag : otherwise;
    }

    internal static class Errors
    {
        public static COMException NoDocument() =>
            new COMException("This command is not available because no document is open.", unchecked((int)0x800A1098));

        public static COMException Fail(string message) => new COMException(message, unchecked((int)0x80004005));

        public static COMException Deleted() => new COMException("Object has been deleted.", unchecked((int)0x800A16E4));

        public static COMException OutOfRange() => new COMException("Value out of range.", unchecked((int)0x800A16C9));

        public static bool IsMissing(object value) => value == null || value is Missing;
    }

    internal sealed class WindowsClass : Windows
    {
        private readonly List<Window> _windows;

        public WindowsClass(IEnumerable<Window> windows) => _windows = windows.ToList();

        public IEnumerator GetEnumerator() => _windows.GetEnumerator();
    }

    internal sealed class UndoRecordClass : UndoRecord
    {
        /// <summary>The name of the custom undo entry being recorded, null when none is.</summary>
        public string Recording { get; private set; }

        public void StartCustomRecord(string Name = "")
        {
            if (Recording == null) Recording = Name ?? string.Empty;
        }

        /// <summary>
        /// No undo entry is ever made in this stub, and ending only clears the name. Word keeps the
        /// recorded edits as one entry in its undo list.
        /// </summary>
        public void EndCustomRecord() => Recording = null;
    }

    internal sealed class WebOptionsClass : DefaultWebOptions
    {
        public bool CheckIfOfficeIsHTMLEditor { get; set; } = true;
    }

    /// <summary>The installed font families, in the order the system lists them.</summary>
    internal sealed class FontNamesClass : FontNames
    {
        private readonly string[] _names = System.Drawing.FontFamily.Families.Select(f => f.Name).ToArray();

        public int Count => _names.Length;

        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public string this[int Index] => Index >= 1 && Index <= _names.Length ? _names[Index - 1] : throw Errors.OutOfRange();
    }

    /// <summary>This Word has no command bars: no bar or control is ever found.</summary>
    internal sealed class CommandBarsClass : Microsoft.Office.Core.CommandBars
    {
        public dynamic this[object Index] => null;

        public object FindControl(object Type, object Id, object Tag, object Visible) => null;
    }
}
