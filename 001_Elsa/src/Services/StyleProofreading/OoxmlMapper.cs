using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Elsa.Services.StyleProofreading;

/// <summary>
/// Reads Word's flat-OPC XML for the style check: the text of each paragraph of the main story
/// and of the notes, each character at the offset Word gives it (counted as the OOXML parser
/// counts), and the fonts and size each run shows once its own properties, its character style,
/// its paragraph's style, its table's style and the document defaults are taken in that order,
/// with theme fonts looked up in the theme.
/// </summary>
internal sealed class OoxmlMapper
{
    /// <summary>
    /// The paragraph mark and the end-of-cell mark, as Word's Range.Text has them.
    /// </summary>
    public const string ParagraphMark = "\r";

    public const string Cell = "\a";

    /// <summary>
    /// The note reference mark at the start of a footnote or endnote, one character in Word.
    /// </summary>
    private const string NoteReferenceMark = "\u0002";

    private static readonly XNamespace W = Strings.wordNamespace;
    private static readonly XNamespace Package = Strings.packageNamespace;
    private static readonly XNamespace Compatibility = Strings.markupCompatibilityNamespace;
    private static readonly XNamespace Drawing = "http://schemas.openxmlformats.org/drawingml/2006/main";

    private readonly XElement? _body;
    private readonly XElement? _theme;
    private readonly Dictionary<string, XElement> _styles = new();
    private readonly XElement? _docDefaults;
    private readonly string? _defaultParagraphStyle;
    private readonly string? _defaultTableStyle;

    public OoxmlMapper(string flatOpcXml)
    {
        var root = XDocument.Parse(flatOpcXml).Root ?? throw new FormatException("The XML has no root element.");

        // A flat-OPC package holds each part's XML under pkg:part/pkg:xmlData; a part is found by
        // its root element. A bare w:document is read as it is.
        XElement? Part(XName name) => root.Name == name
            ? root
            : root.Elements(Package + "part")
                .Select(part => part.Element(Package + "xmlData")?.Elements().FirstOrDefault())
                .FirstOrDefault(element => element?.Name == name);

        _body = Part(W + "document")?.Element(W + "body") ?? throw new FormatException("The XML holds no document body.");
        _theme = Part(Drawing + "theme");
        Footnotes = Part(W + "footnotes");
        Endnotes = Part(W + "endnotes");

        var styles = Part(W + "styles");
        _docDefaults = styles?.Element(W + "docDefaults")?.Element(W + "rPrDefault")?.Element(W + "rPr");
        foreach (var style in styles?.Elements(W + "style") ?? Enumerable.Empty<XElement>())
        {
            var id = Attr(style, "styleId");
            if (id == null)
            {
                continue;
            }

            _styles[id] = style;
            if (Attr(style, "default") is "1" or "true" or "on")
            {
                switch (Attr(style, "type"))
                {
                    case "paragraph":
                        _defaultParagraphStyle = id;
                        break;
                    case "table":
                        _defaultTableStyle = id;
                        break;
                }
            }
        }
    }

    public XElement? Footnotes { get; }

    public XElement? Endnotes { get; }

    /// <summary>
    /// The paragraphs of the main story in document order, each with its offset, as the OOXML
    /// parser lays them out: a paragraph takes its text and its mark, and a table row's end mark
    /// takes one more position after the row's last cell.
    /// </summary>
    public IEnumerable<MappedParagraph> BodyParagraphs()
    {
        // Drawings, pictures, objects and text boxes are no text of the main story.
        var body = new XElement(_body!);
        body.Descendants()
            .Where(e => e.Name == W + "drawing" || e.Name == W + "pict" || e.Name == W + "object" || e.Name == Compatibility + "AlternateContent")
            .ToList()
            .Remove();

        var offset = 0;
        var index = 0;
        foreach (var paragraph in body.Descendants(W + "p").ToList())
        {
            var mapped = Map(paragraph, offset, index++, false);
            yield return mapped;
            offset += mapped.Text.Length + 1;

            var cell = paragraph.Parent?.Name == W + "tc" ? paragraph.Parent : null;
            if (cell != null && !paragraph.ElementsAfterSelf(W + "p").Any()
                && cell.Parent?.Name == W + "tr" && !cell.ElementsAfterSelf(W + "tc").Any())
            {
                offset++;
                index++;
            }
        }
    }

    /// <summary>
    /// The paragraphs of the footnotes or endnotes part, the separators left out. Their offsets
    /// count from 0 in the note story; the reference mark counts as one character.
    /// </summary>
    public IEnumerable<MappedParagraph> NoteParagraphs(XElement? notes)
    {
        var offset = 0;
        foreach (var note in notes?.Elements() ?? Enumerable.Empty<XElement>())
        {
            if (Attr(note, "type") is "separator" or "continuationSeparator" or "continuationNotice")
            {
                continue;
            }

            foreach (var paragraph in note.Descendants(W + "p"))
            {
                var mapped = Map(paragraph, offset, -1, true);
                yield return mapped;
                offset += mapped.Text.Length + 1;
            }
        }
    }

    /// <summary>
    /// The fonts and size text shows in a paragraph of the given styles with no properties of its
    /// own: a null paragraph style is the default one.
    /// </summary>
    public RunFonts DefaultFonts(string? paragraphStyle, bool inTable)
    {
        var chain = StyleChain(paragraphStyle != null && _styles.ContainsKey(paragraphStyle) ? paragraphStyle : _defaultParagraphStyle).ToList();
        if (inTable)
        {
            chain.AddRange(StyleChain(_defaultTableStyle));
        }

        chain.Add(_docDefaults);
        return Resolve(chain);
    }

    private MappedParagraph Map(XElement paragraph, int start, int index, bool isNote)
    {
        var text = new StringBuilder();
        var pieces = new List<TextPiece>();
        foreach (var run in paragraph.Descendants(W + "r"))
        {
            var runText = new StringBuilder();
            foreach (var child in run.Elements())
            {
                var name = child.Name.LocalName;
                runText.Append(child.Name.Namespace != W ? null
                    : name is "t" or "delText" ? child.Value
                    : name == "tab" ? "\t"
                    : name == "cr" ? "\v"
                    : name == "br" ? Attr(child, "type") switch { "page" => "\f", "column" => "\u000e", _ => "\v" }
                    : isNote && name is "footnoteRef" or "endnoteRef" ? NoteReferenceMark
                    : null);
            }

            if (runText.Length == 0)
            {
                continue;
            }

            var ancestors = run.Ancestors().Select(a => a.Name).ToList();
            pieces.Add(new TextPiece(
                text.Length,
                runText.ToString(),
                FontsOf(run, paragraph),
                ancestors.Contains(W + "del") || ancestors.Contains(W + "moveFrom"),
                ancestors.Contains(W + "ins") || ancestors.Contains(W + "moveTo")));
            text.Append(runText);
        }

        return new MappedParagraph(index, start, text.ToString(), paragraph.Ancestors(W + "tc").Any(), pieces);
    }

    private RunFonts FontsOf(XElement run, XElement paragraph)
    {
        var runProperties = run.Element(W + "rPr");
        var chain = new List<XElement?> { runProperties };
        chain.AddRange(StyleChain(Val(runProperties?.Element(W + "rStyle"))));
        chain.AddRange(StyleChain(Val(paragraph.Element(W + "pPr")?.Element(W + "pStyle")) ?? _defaultParagraphStyle));
        var table = paragraph.Ancestors(W + "tbl").FirstOrDefault();
        if (table != null)
        {
            chain.AddRange(StyleChain(Val(table.Element(W + "tblPr")?.Element(W + "tblStyle")) ?? _defaultTableStyle));
        }

        chain.Add(_docDefaults);
        return Resolve(chain);
    }

    /// <summary>
    /// The run properties of a style and of the styles it is based on, nearest first.
    /// </summary>
    private IEnumerable<XElement?> StyleChain(string? styleId)
    {
        for (var depth = 0; styleId != null && depth < 20 && _styles.TryGetValue(styleId, out var style); depth++)
        {
            yield return style.Element(W + "rPr");
            styleId = Val(style.Element(W + "basedOn"));
        }
    }

    /// <summary>
    /// Each value from the nearest properties that set it; w:sz is in half-points. Text with no
    /// size set anywhere is 10 points, as in Word.
    /// </summary>
    private RunFonts Resolve(IReadOnlyList<XElement?> chain)
    {
        var ascii = chain.Select(properties => FontOf(properties, "ascii")).FirstOrDefault(name => name != null);
        var eastAsia = chain.Select(properties => FontOf(properties, "eastAsia")).FirstOrDefault(name => name != null);
        var halfPoints = chain.Select(properties => Val(properties?.Element(W + "sz"))).FirstOrDefault(value => value != null);
        return new RunFonts(ascii, eastAsia, float.TryParse(halfPoints, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var size) ? size / 2 : 10f);
    }

    /// <summary>
    /// A theme font (w:asciiTheme, w:eastAsiaTheme) wins over the font named beside it.
    /// </summary>
    private string? FontOf(XElement? properties, string kind)
    {
        var fonts = properties?.Element(W + "rFonts");
        var theme = Attr(fonts, kind + "Theme");
        return theme != null ? ThemeFont(theme) : Attr(fonts, kind);
    }

    /// <summary>
    /// majorEastAsia or minorEastAsia is the theme's East Asian font (or its Japanese one when
    /// that is empty); the others its Latin font.
    /// </summary>
    private string? ThemeFont(string theme)
    {
        var scheme = _theme?.Descendants(Drawing + (theme.StartsWith("major", StringComparison.Ordinal) ? "majorFont" : "minorFont")).FirstOrDefault();
        if (theme.EndsWith("EastAsia", StringComparison.Ordinal))
        {
            var eastAsia = (string?)scheme?.Element(Drawing + "ea")?.Attribute("typeface");
            return string.IsNullOrEmpty(eastAsia)
                ? (string?)scheme?.Elements(Drawing + "font").FirstOrDefault(f => (string?)f.Attribute("script") == "Jpan")?.Attribute("typeface")
                : eastAsia;
        }

        var latin = (string?)scheme?.Element(Drawing + "latin")?.Attribute("typeface");
        return string.IsNullOrEmpty(latin) ? null : latin;
    }

    private static string? Attr(XElement? element, string name) => (string?)element?.Attribute(W + name);

    private static string? Val(XElement? element) => Attr(element, "val");
}

/// <summary>
/// The fonts of Latin and of East Asian text, and the size in points.
/// </summary>
internal sealed class RunFonts
{
    public RunFonts(string? ascii, string? eastAsia, float size)
    {
        Ascii = ascii;
        EastAsia = eastAsia;
        Size = size;
    }

    public string? Ascii { get; }

    public string? EastAsia { get; }

    public float Size { get; }
}

/// <summary>
/// A run's text, at its offset in the paragraph's text, with the fonts it shows.
/// </summary>
internal sealed class TextPiece
{
    public TextPiece(int offset, string text, RunFonts fonts, bool deleted, bool inserted)
    {
        Offset = offset;
        Text = text;
        Fonts = fonts;
        Deleted = deleted;
        Inserted = inserted;
    }

    public int Offset { get; }

    public string Text { get; }

    public RunFonts Fonts { get; }

    public bool Deleted { get; }

    public bool Inserted { get; }
}

/// <summary>
/// A paragraph's text (without its mark) at its offset in its story. Index is its place among
/// the OOXML parser's paragraphs (row end marks counted), -1 in the notes.
/// </summary>
internal sealed class MappedParagraph
{
    public MappedParagraph(int index, int start, string text, bool inTable, IReadOnlyList<TextPiece> pieces)
    {
        Index = index;
        Start = start;
        Text = text;
        InTable = inTable;
        Pieces = pieces;
    }

    public int Index { get; }

    public int Start { get; }

    public string Text { get; }

    public bool InTable { get; }

    public IReadOnlyList<TextPiece> Pieces { get; }
}
