// Stands in for Microsoft.Office.Interop.Word: the formatting, section and review members of Word's object
// model that the Zenlalio macros call (styles, fonts, character-unit indents, line numbers, footer page
// numbers, tracked revisions, comments, highlight and shading) and the indents in points that the indent
// formatter sets. Model/Formatting.cs implements them.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public partial interface Document
    {
        Styles Styles { get; }
        Sections Sections { get; }
        Revisions Revisions { get; }
        Comments Comments { get; }
        void DeleteAllComments();
        bool TrackFormatting { get; set; }
    }

    public partial interface Range
    {
        /// <summary>Applies a style given by name, by <see cref="WdBuiltinStyle"/> or as a <see cref="Style"/>.</summary>
        void set_Style(ref object prop);
        Font Font { get; }
        ParagraphFormat ParagraphFormat { get; }
        WdColorIndex HighlightColorIndex { get; set; }
        Shading Shading { get; }
    }

    public partial interface Fields
    {
        /// <summary>Updates the fields; 0 when every field updated.</summary>
        int Update();
    }

    /// <summary>The document's styles, found by name or by <see cref="WdBuiltinStyle"/>.</summary>
    [ComImport, Guid("1CA0D2E7-FACB-4B13-8591-74B24332E6E5"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Styles
    {
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        Style this[object Index] { get; }
        Style Add(string Name, [Optional] ref object Type);
    }

    [ComImport, Guid("6DC6F285-52BE-4202-88E2-B0402BD72609"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Style
    {
        Font Font { get; }
        ParagraphFormat ParagraphFormat { get; }
    }

    [ComImport, Guid("B190E285-5855-4744-BFE6-A9DA2CCA9C0E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Font
    {
        /// <summary>The font of Latin text.</summary>
        string Name { get; set; }
        /// <summary>The font of East Asian text.</summary>
        string NameFarEast { get; set; }
        float Size { get; set; }
    }

    [ComImport, Guid("6936079E-02C4-4C0A-8884-D585E77F75F3"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ParagraphFormat
    {
        /// <summary>Left indent in characters.</summary>
        float CharacterUnitLeftIndent { get; set; }
        /// <summary>First-line indent in characters (negative for a hanging indent).</summary>
        float CharacterUnitFirstLineIndent { get; set; }
        /// <summary>Left indent in points.</summary>
        float LeftIndent { get; set; }
        /// <summary>First-line indent in points (negative for a hanging indent).</summary>
        float FirstLineIndent { get; set; }
    }

    [ComImport, Guid("D08AE689-89E4-4AEF-8B45-F919E1722AB8"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Sections : IEnumerable
    {
        int Count { get; }
    }

    [ComImport, Guid("7967E3E9-AC45-4C5C-B061-0527FBBD6634"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Section
    {
        PageSetup PageSetup { get; }
        HeadersFooters Footers { get; }
    }

    [ComImport, Guid("62DCFDB9-8FE7-47EB-9E03-7B56FDB318E6"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface PageSetup
    {
        LineNumbering LineNumbering { get; }
    }

    [ComImport, Guid("42C0CC6E-A9F1-4661-A0D7-B7D2A67530E0"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface LineNumbering
    {
        /// <summary>-1 (true) when line numbers are shown, 0 when not.</summary>
        int Active { get; set; }
    }

    [ComImport, Guid("D1EFD591-23FC-4F53-BE57-DD91C8647A47"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface HeadersFooters
    {
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        HeaderFooter this[WdHeaderFooterIndex Index] { get; }
    }

    [ComImport, Guid("0316558E-AE49-4178-A891-20E0A15875D2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface HeaderFooter
    {
        PageNumbers PageNumbers { get; }
    }

    [ComImport, Guid("22923B32-83BE-46CA-BBBD-A2D274962998"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface PageNumbers
    {
        int Count { get; }
        PageNumber Add([Optional] ref object PageNumberAlignment, [Optional] ref object FirstPage);
    }

    [ComImport, Guid("8C2D7C70-F42A-48B4-AFDF-48CBFB4EA2A7"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface PageNumber
    {
    }

    [ComImport, Guid("4E29A78A-7972-4C2F-A780-28E2E47BAE77"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Revisions : IEnumerable
    {
        int Count { get; }
        void AcceptAll();
    }

    [ComImport, Guid("C3F87961-F357-4EAF-843E-E239BD66A84F"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Revision
    {
        WdRevisionType Type { get; }
        void Accept();
    }

    [ComImport, Guid("0EA1B3AA-42E0-4BF0-A327-5B7B7F855809"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Comments
    {
        int Count { get; }
    }

    [ComImport, Guid("5A65ACE8-685B-4EEA-934D-BACB86D1AFFF"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface Shading
    {
        WdColor BackgroundPatternColor { get; set; }
    }

    public enum WdBuiltinStyle
    {
        wdStyleNormal = -1
    }

    public enum WdStyleType
    {
        wdStyleTypeParagraph = 1
    }

    public enum WdHeaderFooterIndex
    {
        wdHeaderFooterPrimary = 1
    }

    public enum WdPageNumberAlignment
    {
        wdAlignPageNumberCenter = 1
    }

    public enum WdColorIndex
    {
        wdNoHighlight = 0
    }

    public enum WdColor
    {
        wdColorAutomatic = -16777216
    }

    public enum WdRevisionType
    {
        wdRevisionInsert = 1,
        wdRevisionDelete = 2,
        wdRevisionProperty = 3,
        wdRevisionParagraphNumber = 4,
        wdRevisionStyle = 8,
        wdRevisionParagraphProperty = 10,
        wdRevisionTableProperty = 11,
        wdRevisionSectionProperty = 12,
        wdRevisionStyleDefinition = 13
    }
}
