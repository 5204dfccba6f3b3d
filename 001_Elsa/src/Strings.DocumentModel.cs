namespace Elsa;

/// <summary>
/// XML namespaces of the WordprocessingML that Services/OOXmlService and the OOXML parser read.
/// </summary>
internal static partial class Strings
{
    /// <summary>
    /// The main WordprocessingML namespace (prefix w): paragraphs, runs, text, revisions.
    /// </summary>
    public const string wordNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>
    /// The WordprocessingML drawing namespace (prefix wp).
    /// </summary>
    public const string wpNamespace = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";

    /// <summary>
    /// The namespace OOXmlService reads the paragraph id (paraId) from. Word writes paraId in the
    /// Word 2010 namespace (prefix w14), so that is its value.
    /// </summary>
    public const string w16exNamespace = "http://schemas.microsoft.com/office/word/2010/wordml";

    /// <summary>
    /// The flat-OPC package namespace (prefix pkg) of Range.WordOpenXML and Document.WordOpenXML.
    /// </summary>
    public const string packageNamespace = "http://schemas.microsoft.com/office/2006/xmlPackage";

    /// <summary>
    /// The markup-compatibility namespace (prefix mc), whose AlternateContent holds drawings.
    /// </summary>
    public const string markupCompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    /// <summary>
    /// The building-block gallery Word gives the content control around a table of contents, and
    /// the field instruction of a table of contents.
    /// </summary>
    public const string TableOfContentsGallery = "Table of Contents";

    public const string TocFieldInstruction = "TOC";

    public const string OOXmlParseFailedLog = "Failed to parse the OOXML: {Error}";

    public const string VirtualParagraphsOutOfDateLog = "The document's OOXML could not be parsed; the virtual paragraphs are out of date";
}
