// Stands in for Microsoft.Office.Interop.Word: the interfaces of Word's object model that Elsa calls,
// shaped as COM interfaces ([ComImport]) so that calls written with or without `ref` compile as they do
// against Word. The managed classes in Model/ implement them over an in-memory document.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>Word itself: its documents, windows, selection and application-wide settings.</summary>
    [ComImport, Guid("21260FB8-5607-4905-9991-BCB9A6F3B4EE"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [CoClass(typeof(ApplicationClass))]
    public interface Application : ApplicationEvents4_Event
    {
        Document ActiveDocument { get; }
        Window ActiveWindow { get; }
        int BackgroundPrintingStatus { get; }
        int BackgroundSavingStatus { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        DefaultWebOptions DefaultWebOptions();
        Documents Documents { get; }
        FontNames FontNames { get; }
        string Path { get; }
        void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
        Selection Selection { get; }
        UndoRecord UndoRecord { get; }
        string Version { get; }
        Windows Windows { get; }
    }

    /// <summary>The open documents.</summary>
    [ComImport, Guid("503D9ADF-D745-4853-AF92-59612B38EE9D"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Documents
    {
        int Count { get; }

        Document Open(ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly,
            [Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate,
            [Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate,
            [Optional] ref object Format, [Optional] ref object Encoding, [Optional] ref object Visible,
            [Optional] ref object OpenAndRepair, [Optional] ref object DocumentDirection, [Optional] ref object NoEncodingDialog,
            [Optional] ref object XMLTransform);

        Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType,
            [Optional] ref object Visible);
    }

    /// <summary>One open document.</summary>
    [ComImport, Guid("4DE5A9CD-5979-4978-84CA-43281FC2215C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public partial interface Document
    {
        void Activate();
        Window ActiveWindow { get; }
        Application Application { get; }
        Bookmarks Bookmarks { get; }
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
        Range Content { get; }
        ContentControls ContentControls { get; }
        Microsoft.Office.Core.CustomXMLParts CustomXMLParts { get; }
        Endnotes Endnotes { get; }
        Fields Fields { get; }
        Footnotes Footnotes { get; }
        string FullName { get; }
        string Name { get; }
        Paragraphs Paragraphs { get; }
        string Path { get; }
        Range Range([Optional] ref object Start, [Optional] ref object End);
        void Save();
        bool Saved { get; set; }
        bool TrackRevisions { get; set; }
        Windows Windows { get; }
        string WordOpenXML { get; }
    }

    /// <summary>A document window.</summary>
    [ComImport, Guid("846BF64B-4712-47E2-B127-56C1B5E95FCB"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Window
    {
        Document Document { get; }
        int Hwnd { get; }
        Selection Selection { get; }
        bool Visible { get; set; }
        /// <summary>The screen rectangle, in pixels, that bounds the range given as obj.</summary>
        void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, object obj);
        /// <summary>The collapsed range at the screen point (pixels), or null off the text.</summary>
        object RangeFromPoint(int x, int y);
    }

    /// <summary>A set of windows, enumerated with foreach.</summary>
    [ComImport, Guid("D79572F6-0335-41D6-843D-9A85873D9167"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Windows : IEnumerable
    {
    }

    /// <summary>A span of the document's text between two character offsets.</summary>
    [ComImport, Guid("425499DF-BA7F-4A64-9B3A-9D163E5F556A"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public partial interface Range
    {
        int Start { get; }
        int End { get; }
        string Text { get; set; }
        Characters Characters { get; }
        Paragraphs Paragraphs { get; }
        ListFormat ListFormat { get; }
        WdStoryType StoryType { get; }
        void Select();
        void SetRange(int Start, int End);
        void Collapse([Optional] ref object Direction);
        void InsertXML(string XML, [Optional] ref object Transform);
        void InsertFile(string FileName, [Optional] ref object Range, [Optional] ref object ConfirmConversions,
            [Optional] ref object Link, [Optional] ref object Attachment);
    }

    /// <summary>The selection in a window.</summary>
    [ComImport, Guid("65A48B69-CC67-44C9-9E08-BA41F76576A2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Selection
    {
        Document Document { get; }
        Range Range { get; }
        int Start { get; }
        int End { get; }
        Paragraphs Paragraphs { get; }
    }

    [ComImport, Guid("FE9861AE-FFD3-430D-BCF5-A631C31D9560"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Paragraphs
    {
        int Count { get; }
        [IndexerName("_Default")]
        Paragraph this[int Index] { get; }
    }

    [ComImport, Guid("68457586-E89B-4A33-87B5-01AA87423DA3"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Paragraph
    {
        Range Range { get; }
        int ParaID { get; }
    }

    [ComImport, Guid("A80C7CCF-941B-4708-9201-44E7EDA678EB"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ListFormat
    {
        WdListType ListType { get; }
        string ListString { get; }
        int ListLevelNumber { get; }
        int ListValue { get; }
    }

    [ComImport, Guid("38AEC79A-80E7-425A-8829-3050D1DD03BF"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Bookmarks
    {
        int Count { get; }
        [IndexerName("_Default")]
        Bookmark this[object Index] { get; }
        bool Exists(string Name);
        Bookmark Item(ref object Index);
        Bookmark Add(string Name, [Optional] ref object Range);
    }

    [ComImport, Guid("D8361EDD-977E-4AF3-AD44-09CF0A61D68C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Bookmark
    {
        string Name { get; }
        Range Range { get; }
    }

    [ComImport, Guid("2902E554-BD32-4280-87C8-7E6C786659B1"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ContentControls : IEnumerable
    {
    }

    [ComImport, Guid("878479D5-C54D-4B70-A82F-AA2BA60AB6BE"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ContentControl
    {
        string Title { get; }
        Range Range { get; }
    }

    [ComImport, Guid("C9B1DC9E-49A8-4741-993A-2F7EEF51DBD6"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Characters
    {
        int Count { get; }
        [IndexerName("_Default")]
        Range this[int Index] { get; }
    }

    [ComImport, Guid("22B7C448-B4DE-4A26-81C5-257A7F8EAA3B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public partial interface Fields
    {
        int Count { get; }
        [IndexerName("_Default")]
        Field this[int Index] { get; }
    }

    [ComImport, Guid("7D310918-8042-4571-8BF1-7CA59CAF7966"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Field
    {
        Range Code { get; }
        Range Result { get; }
    }

    [ComImport, Guid("9A9284D2-4138-493D-8469-45EEC70B97F2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Footnotes
    {
        int Count { get; }
        [IndexerName("_Default")]
        Footnote this[int Index] { get; }
    }

    [ComImport, Guid("27935275-7305-40B0-BC2C-5EEA7F6B779F"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Footnote
    {
        Range Range { get; }
    }

    [ComImport, Guid("FB24BDFC-0FBA-41F5-95FB-3B2AB9CBA73E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Endnotes
    {
        int Count { get; }
        [IndexerName("_Default")]
        Endnote this[int Index] { get; }
    }

    [ComImport, Guid("6E858AD1-A54A-499F-807A-503FC579243B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Endnote
    {
        Range Range { get; }
    }

    /// <summary>The names of the fonts installed.</summary>
    [ComImport, Guid("1720A5B0-5AD3-4EE8-8B85-EA4D9304E813"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface FontNames
    {
        int Count { get; }
        [IndexerName("_Default")]
        string this[int Index] { get; }
    }

    /// <summary>Groups the edits made between its two calls into one undo entry.</summary>
    [ComImport, Guid("BCA8663F-797E-447F-8E42-93847863EA45"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface UndoRecord
    {
        void StartCustomRecord(string Name = "");
        void EndCustomRecord();
    }

    [ComImport, Guid("57CDBE52-76CD-4AB9-A3FD-E2FC8E76C12A"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface DefaultWebOptions
    {
        bool CheckIfOfficeIsHTMLEditor { get; set; }
    }

    public delegate void ApplicationEvents4_DocumentChangeEventHandler();
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ApplicationEvents4_WindowBeforeRightClickEventHandler(Selection Sel, ref bool Cancel);
    public delegate void ApplicationEvents4_WindowBeforeDoubleClickEventHandler(Selection Sel, ref bool Cancel);

    /// <summary>The application events the add-in subscribes to.</summary>
    public interface ApplicationEvents4_Event
    {
        /// <summary>Raised when a document is opened, created, closed or activated.</summary>
        event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        event ApplicationEvents4_WindowBeforeRightClickEventHandler WindowBeforeRightClick;
        event ApplicationEvents4_WindowBeforeDoubleClickEventHandler WindowBeforeDoubleClick;
    }

    public enum WdCollapseDirection
    {
        wdCollapseEnd = 0,
        wdCollapseStart = 1
    }

    public enum WdListType
    {
        wdListNoNumbering = 0,
        wdListSimpleNumbering = 3
    }

    public enum WdSaveOptions
    {
        wdPromptToSaveChanges = -2,
        wdSaveChanges = -1,
        wdDoNotSaveChanges = 0
    }

    public enum WdStoryType
    {
        wdMainTextStory = 1,
        wdCommentsStory = 4
    }
}
