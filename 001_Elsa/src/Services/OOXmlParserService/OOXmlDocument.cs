using System;
using Elsa.Models;

namespace Elsa.Services.OOXmlParserService;

/// <summary>
/// A document as the OOXML parser reads it: its paragraphs in document order and the ranges of
/// its tables of contents. Offsets are character positions of Word's main story. Compare two
/// documents with OOXmlDocumentEqualityComparer.
/// </summary>
public struct OOXmlDocument
{
    /// <summary>
    /// A document with no paragraphs and no table of contents.
    /// </summary>
    public static OOXmlDocument Default => new()
    {
        Paragraphs = Array.Empty<OOXmlParagraph>(),
        TocRanges = Array.Empty<OffsetRange>(),
    };

    public OOXmlParagraph[] Paragraphs { get; set; }

    /// <summary>
    /// Each range runs from the start of a table of contents' first paragraph to the end of its
    /// last, sorted and merged.
    /// </summary>
    public OffsetRange[] TocRanges { get; set; }
}

/// <summary>
/// One paragraph of the main story (or the end-of-row mark of a table row).
/// <para>
/// Text is the paragraph as Word's Range.Text gives it: kept, inserted and deleted runs in order,
/// then the paragraph mark ("\r", or "\r\a" at the end of a table cell or row, which takes one
/// position). Start and End are its positions in the story.
/// </para>
/// <para>
/// HiddenRanges are the paragraph-relative ranges of Text in hidden runs. DeletedTexts are the
/// paragraph's deleted runs, at ranges that count no hidden text. RevisionAppliedText is Text with
/// its deleted and hidden runs and its mark left out.
/// </para>
/// </summary>
public struct OOXmlParagraph
{
    /// <summary>
    /// The paragraph's w14:paraId, null when it has none (and for a row mark).
    /// </summary>
    public int? ParaId { get; set; }

    public int Start { get; set; }

    public int End { get; set; }

    public string? Text { get; set; }

    public string? RevisionAppliedText { get; set; }

    /// <summary>
    /// The paragraph's text direction, or its section's; null when neither says.
    /// </summary>
    public TextDirection? TextDirection { get; set; }

    /// <summary>
    /// The numbering scope; the parser leaves it empty (the paragraph then takes its default).
    /// </summary>
    public NumberingScope NumberingScope { get; set; }

    /// <summary>
    /// The list number Word shows before the paragraph ("第3条", "(2)"), null when it has none.
    /// </summary>
    public string? NumberingText { get; set; }

    /// <summary>
    /// The list number the paragraph has once all revisions are accepted; null when it has none
    /// then (its paragraph mark is deleted, or it has no list number).
    /// </summary>
    public string? AcceptedNumberingText { get; set; }

    /// <summary>
    /// The zero-based list level, null without a list number.
    /// </summary>
    public int? ListLevelNumber { get; set; }

    /// <summary>
    /// The number of the paragraph in its list (accepted, when it survives acceptance).
    /// </summary>
    public int? ListValue { get; set; }

    /// <summary>
    /// The numbering recognised in the list number, or else at the start of the paragraph's text.
    /// </summary>
    public NumberingDetection? NumberingDetection { get; set; }

    public OffsetRange[]? HiddenRanges { get; set; }

    public OOXmlDeletedText[]? DeletedTexts { get; set; }
}

/// <summary>
/// The scope a paragraph's numbering is counted in.
/// </summary>
public struct NumberingScope
{
    public string? Id { get; set; }

    public string? Kind { get; set; }

    public string? Title { get; set; }
}
