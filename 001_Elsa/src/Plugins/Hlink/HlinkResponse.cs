using System.Collections.Generic;

namespace Elsa.Plugins.Hlink;

/// <summary>
/// The result of an Hlink parse (IHlinkService.Parse): one HlinkResult per result the server sent,
/// in its order.
/// </summary>
public sealed class HlinkResponse
{
    public HlinkResponse(List<HlinkResult> results)
    {
        Results = results;
    }

    public List<HlinkResult> Results { get; }
}

/// <summary>
/// The parsed paragraphs of one result, in document order.
/// </summary>
public sealed class HlinkResult
{
    public HlinkResult(List<HlinkParagraph> paragraphs)
    {
        Paragraphs = paragraphs;
    }

    public List<HlinkParagraph> Paragraphs { get; }
}

/// <summary>
/// A paragraph is either text (Kind Text, Text set) or a table cell group (Kind CellGroup,
/// CellGroup set); an Unknown paragraph has neither.
/// </summary>
public sealed class HlinkParagraph
{
    public HlinkParagraph(ParagraphKind kind, HlinkTextParagraph? text, CellGroup? cellGroup)
    {
        Kind = kind;
        Text = text;
        CellGroup = cellGroup;
    }

    public ParagraphKind Kind { get; }

    public HlinkTextParagraph? Text { get; }

    public CellGroup? CellGroup { get; }
}

/// <summary>
/// A text paragraph and the statute links found in it. Link offsets count Unicode scalar values
/// from the start of the paragraph text.
/// </summary>
public sealed class HlinkTextParagraph
{
    public HlinkTextParagraph(string poskey, string text, ulong offset, List<Link> linkInfoList)
    {
        Poskey = poskey;
        Text = text;
        Offset = offset;
        Links = linkInfoList;
    }

    public string Poskey { get; }

    public string Text { get; }

    public ulong Offset { get; }

    public List<Link> Links { get; }
}

/// <summary>
/// A table's rows.
/// </summary>
public sealed class CellGroup
{
    public CellGroup(string poskey, List<Tr> trs)
    {
        Poskey = poskey;
        Trs = trs;
    }

    public string Poskey { get; }

    public List<Tr> Trs { get; }
}

public enum CellType
{
    Header,
    Data
}

/// <summary>
/// A table row and its cells.
/// </summary>
public sealed class Tr
{
    public Tr(CellType cellType, List<Cell> cells)
    {
        CellType = cellType;
        Cells = cells;
    }

    public CellType CellType { get; }

    public List<Cell> Cells { get; }
}

/// <summary>
/// A table cell, its text and the links found in it.
/// </summary>
public sealed class Cell
{
    public Cell(string text, List<Link> linkInfoList, ulong offset, ulong columnNo, ulong rowspan, ulong colspan)
    {
        Text = text;
        Links = linkInfoList;
        Offset = offset;
        ColumnNo = columnNo;
        Rowspan = rowspan;
        Colspan = colspan;
    }

    public string Text { get; }

    public List<Link> Links { get; }

    public ulong Offset { get; }

    public ulong ColumnNo { get; }

    public ulong Rowspan { get; }

    public ulong Colspan { get; }
}
