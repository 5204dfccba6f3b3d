using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using Elsa.Logging;
using Elsa.Models;
using Microsoft.Extensions.Logging;

namespace Elsa.Services.OOXmlParserService;

/// <summary>
/// Parses the flat-OPC XML of Word's Document.WordOpenXML / Range.WordOpenXML (or a .docx file)
/// into the paragraphs of the main story: their text, positions, deleted and hidden runs, list
/// numbers, and the tables of contents. The text of each paragraph is read by
/// OOXmlService.ProcessElement.
/// </summary>
public class OOXmlParserService : IOOXmlParserService
{
    private static readonly XNamespace W = Strings.wordNamespace;
    private static readonly XNamespace Package = Strings.packageNamespace;
    private static readonly XNamespace Compatibility = Strings.markupCompatibilityNamespace;

    /// <summary>
    /// Marks, on the parser's own copy of the body, the text of hidden runs.
    /// </summary>
    private static readonly XName HiddenMark = XNamespace.Get("urn:elsa:ooxml-parser") + "hidden";

    private readonly ILogger? _logger = ElsaLogger.Instance.CreateLogger(nameof(OOXmlParserService));

    public event Action<OOXmlDocument>? DocumentReparsed;

    public async Task<OOXmlDocument?> ParseOOXmlAsync(string xmlString, CancellationToken cancellationToken = default)
    {
        var document = await Task.Run(() => TryParse(() => xmlString, cancellationToken), cancellationToken).ConfigureAwait(false);
        if (document.HasValue)
        {
            DocumentReparsed?.Invoke(document.Value);
        }

        return document;
    }

    public async Task<OOXmlDocument?> ParseOOXmlFileAsync(string filePath, CancellationToken cancellationToken = default)
    {
        var document = await Task.Run(() => TryParse(() => ReadFile(filePath), cancellationToken), cancellationToken).ConfigureAwait(false);
        if (document.HasValue)
        {
            DocumentReparsed?.Invoke(document.Value);
        }

        return document;
    }

    private OOXmlDocument? TryParse(Func<string> readXml, CancellationToken cancellationToken)
    {
        try
        {
            return Parse(readXml(), cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, Strings.OOXmlParseFailedLog, ex.Message);
            return null;
        }
    }

    /// <summary>
    /// A .docx (a zip package) is read as its flat-OPC XML; any other file as XML text. The file is
    /// read with sharing allowed, as Word keeps the documents it has open.
    /// </summary>
    private static string ReadFile(string filePath)
    {
        var bytes = new MemoryStream();
        using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        {
            file.CopyTo(bytes);
        }

        bytes.Position = 0;
        if (bytes.Length > 1 && bytes.GetBuffer()[0] == 'P' && bytes.GetBuffer()[1] == 'K')
        {
            using var package = WordprocessingDocument.Open(bytes, false);
            return package.ToFlatOpcString();
        }

        using var reader = new StreamReader(bytes, Encoding.UTF8, true);
        return reader.ReadToEnd();
    }

    private static OOXmlDocument Parse(string xml, CancellationToken cancellationToken)
    {
        var root = XDocument.Parse(xml).Root ?? throw new FormatException("The XML has no root element.");

        // A flat-OPC package holds each part's XML under pkg:part/pkg:xmlData; a part is found by
        // its root element. A bare w:document is read as it is.
        XElement? Part(XName name) => root.Name == name
            ? root
            : root.Elements(Package + "part")
                .Select(part => part.Element(Package + "xmlData")?.Elements().FirstOrDefault())
                .FirstOrDefault(element => element?.Name == name);

        var source = Part(W + "document")?.Element(W + "body") ?? throw new FormatException("The XML holds no document body.");
        var numbering = new OOXmlNumbering(Part(W + "numbering"), Part(W + "styles"));

        // The body is copied, so that it can be rewritten for ProcessElement.
        var body = new XElement(source);

        // Drawings, pictures, objects and text boxes are no text of the main story.
        body.Descendants()
            .Where(e => e.Name == W + "drawing" || e.Name == W + "pict" || e.Name == W + "object" || e.Name == Compatibility + "AlternateContent")
            .ToList()
            .Remove();

        var paragraphs = body.Descendants(W + "p").ToList();
        var tocParagraphs = FindTablesOfContents(body, paragraphs);
        var directions = TextDirections(body, paragraphs);
        Normalize(body);

        var processed = new HashSet<XElement>();
        var result = new List<OOXmlParagraph>(paragraphs.Count);
        var starts = new int[paragraphs.Count];
        var ends = new int[paragraphs.Count];
        var offset = 0;
        for (var i = 0; i < paragraphs.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var paragraph = paragraphs[i];
            var read = OOXmlService.OOXmlService.ProcessElement(paragraph, processed).Last();

            // A cell's last paragraph mark is its end-of-cell mark, and after a row's last cell
            // comes the end-of-row mark: one position each, "\r\a" in Word's text.
            var cell = paragraph.Parent?.Name == W + "tc" ? paragraph.Parent : null;
            var cellEnd = cell != null && !paragraph.ElementsAfterSelf(W + "p").Any();
            var parsed = BuildParagraph(paragraph, read, offset, cellEnd ? "\r\a" : "\r", directions[i]);

            var list = numbering.ListOf(paragraph);
            if (list is { } entry)
            {
                // A paragraph whose mark is deleted joins the next one when the deletion is
                // accepted, so it keeps no number of its own.
                var survives = paragraph.Element(W + "pPr")?.Element(W + "rPr")?.Element(W + "del") == null;
                var counted = numbering.Count(entry.numId, entry.ilvl, survives);
                parsed.NumberingText = counted.shown;
                parsed.AcceptedNumberingText = counted.accepted;
                parsed.ListLevelNumber = entry.ilvl;
                parsed.ListValue = counted.acceptedValue ?? counted.shownValue;
            }

            parsed.NumberingDetection = NumberingDetection.Detect(parsed.NumberingText ?? parsed.RevisionAppliedText, list?.ilvl);

            result.Add(parsed);
            starts[i] = parsed.Start;
            ends[i] = parsed.End;
            offset = parsed.End;

            if (cellEnd && cell!.Parent?.Name == W + "tr" && !cell.ElementsAfterSelf(W + "tc").Any())
            {
                result.Add(new OOXmlParagraph
                {
                    Start = offset,
                    End = offset + 1,
                    Text = "\r\a",
                    RevisionAppliedText = string.Empty,
                    HiddenRanges = Array.Empty<OffsetRange>(),
                    DeletedTexts = Array.Empty<OOXmlDeletedText>(),
                });
                offset++;
            }
        }

        return new OOXmlDocument
        {
            Paragraphs = result.ToArray(),
            TocRanges = OffsetRange.MergeRanges(tocParagraphs.Select(t => new OffsetRange(starts[t.first], ends[t.last])).ToList()).ToArray(),
        };
    }

    /// <summary>
    /// Builds the paragraph from what ProcessElement read: its kept text (deleted runs left out)
    /// and its deleted runs, at positions that count kept and deleted text alike.
    /// </summary>
    private static OOXmlParagraph BuildParagraph(XElement paragraph, Models.OOXmlParagraph read, int start, string mark, TextDirection? direction)
    {
        var kept = read.Text ?? string.Empty;
        var deletions = read.DeletedTexts ?? new List<OOXmlDeletedText>();

        // The paragraph's text in document order: the deleted runs put back among the kept text.
        var full = new StringBuilder();
        var keptIndex = 0;
        foreach (var deletion in deletions)
        {
            var take = Math.Max(0, Math.Min(kept.Length - keptIndex, deletion.Range.Start - full.Length));
            full.Append(kept, keptIndex, take);
            keptIndex += take;
            full.Append(deletion.Text);
        }

        full.Append(kept, keptIndex, kept.Length - keptIndex);
        var text = full.ToString();

        // Hidden runs: the text elements, in document order, give the positions.
        var hidden = new List<OffsetRange>();
        var position = 0;
        foreach (var element in paragraph.Descendants().Where(e => e.Name == W + "t" || e.Name == W + "delText"))
        {
            var length = element.Value.Length;
            if (length > 0 && element.Attribute(HiddenMark) != null)
            {
                hidden.Add(new OffsetRange(position, position + length));
            }

            position += length;
        }

        // ProcessElement leaves out the text of a deleted table row; the runs are then no guide.
        if (position != text.Length)
        {
            hidden.Clear();
        }

        hidden = OffsetRange.MergeRanges(hidden);

        var isHidden = new bool[text.Length];
        foreach (var range in hidden)
        {
            for (var i = range.Start; i < range.End; i++)
            {
                isHidden[i] = true;
            }
        }

        var isDeleted = new bool[text.Length];
        foreach (var deletion in deletions)
        {
            for (var i = Math.Max(0, deletion.Range.Start); i < Math.Min(text.Length, deletion.Range.End); i++)
            {
                isDeleted[i] = true;
            }
        }

        // Deleted runs are placed counting no hidden text, and keep only their visible text.
        int Visible(int at) => at - hidden.Sum(h => Math.Max(0, Math.Min(at, h.End) - h.Start));
        string VisibleText(int from, int to) => new(Enumerable.Range(from, Math.Max(0, to - from)).Where(i => !isHidden[i]).Select(i => text[i]).ToArray());

        var deleted = deletions
            .Select(d => (d, from: Math.Max(0, d.Range.Start), to: Math.Min(text.Length, d.Range.End)))
            .Where(x => Visible(x.to) > Visible(x.from))
            .Select(x => new OOXmlDeletedText
            {
                Range = new OffsetRange(Visible(x.from), Visible(x.to)),
                Text = VisibleText(x.from, x.to),
            })
            .ToArray();

        var revisionApplied = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            if (!isHidden[i] && !isDeleted[i])
            {
                revisionApplied.Append(text[i]);
            }
        }

        return new OOXmlParagraph
        {
            ParaId = read.ParaID,
            Start = start,
            End = start + text.Length + 1,
            Text = text + mark,
            RevisionAppliedText = revisionApplied.ToString(),
            TextDirection = direction,
            HiddenRanges = hidden.ToArray(),
            DeletedTexts = deleted,
        };
    }

    /// <summary>
    /// Rewrites the copied body so that its text is what ProcessElement counts: tabs and breaks
    /// become the characters Word's text has for them, the text of hidden runs is marked, and
    /// text outside w:t and w:delText (field instructions) is dropped.
    /// </summary>
    private static void Normalize(XElement body)
    {
        foreach (var run in body.Descendants(W + "r").ToList())
        {
            foreach (var child in run.Elements().ToList())
            {
                var character = child.Name == W + "tab" ? "\t"
                    : child.Name == W + "cr" ? "\v"
                    : child.Name == W + "br" ? (string?)child.Attribute(W + "type") switch
                    {
                        "page" => "\f",
                        "column" => "\u000e",
                        _ => "\v",
                    }
                    : null;
                if (character != null)
                {
                    child.ReplaceWith(new XElement(W + "t", character));
                }
            }

            if (OOXmlNumbering.IsOn(run.Element(W + "rPr")?.Element(W + "vanish")))
            {
                foreach (var text in run.Elements().Where(e => e.Name == W + "t" || e.Name == W + "delText"))
                {
                    text.SetAttributeValue(HiddenMark, "1");
                }
            }
        }

        body.DescendantNodes()
            .OfType<XText>()
            .Where(t => t.Parent?.Name != W + "t" && t.Parent?.Name != W + "delText")
            .ToList()
            .Remove();
    }

    /// <summary>
    /// The first and last paragraph (as indexes of paragraphs) of each table of contents: the
    /// content controls Word puts around one (building-block gallery "Table of Contents"), and the
    /// TOC fields, simple or complex (begin, instruction, separate, end, possibly over several
    /// paragraphs and around PAGEREF fields).
    /// </summary>
    private static List<(int first, int last)> FindTablesOfContents(XElement body, List<XElement> paragraphs)
    {
        var index = new Dictionary<XElement, int>();
        for (var i = 0; i < paragraphs.Count; i++)
        {
            index[paragraphs[i]] = i;
        }

        int? IndexOf(XElement element)
        {
            var paragraph = element.AncestorsAndSelf(W + "p").FirstOrDefault();
            return paragraph != null && index.TryGetValue(paragraph, out var i) ? i : null;
        }

        static bool IsToc(string instruction)
        {
            var trimmed = instruction.TrimStart();
            return trimmed.StartsWith(Strings.TocFieldInstruction, StringComparison.Ordinal)
                && (trimmed.Length == Strings.TocFieldInstruction.Length || char.IsWhiteSpace(trimmed[Strings.TocFieldInstruction.Length]) || trimmed[Strings.TocFieldInstruction.Length] == '\\');
        }

        var found = new List<(int first, int last)>();
        foreach (var sdt in body.Descendants(W + "sdt"))
        {
            var gallery = sdt.Element(W + "sdtPr")?.Element(W + "docPartObj")?.Element(W + "docPartGallery")?.Attribute(W + "val")?.Value;
            var inner = sdt.Descendants(W + "p").Where(index.ContainsKey).ToList();
            if (gallery == Strings.TableOfContentsGallery && inner.Count > 0)
            {
                found.Add((index[inner[0]], index[inner[inner.Count - 1]]));
            }
        }

        var open = new Stack<(int? first, StringBuilder instruction)>();
        foreach (var element in body.Descendants())
        {
            if (element.Name == W + "fldSimple")
            {
                if (IsToc((string?)element.Attribute(W + "instr") ?? string.Empty) && IndexOf(element) is { } at)
                {
                    found.Add((at, at));
                }
            }
            else if (element.Name == W + "fldChar")
            {
                switch ((string?)element.Attribute(W + "fldCharType"))
                {
                    case "begin":
                        open.Push((IndexOf(element), new StringBuilder()));
                        break;
                    case "end" when open.Count > 0:
                        var field = open.Pop();
                        if (IsToc(field.instruction.ToString()) && field.first is { } first && IndexOf(element) is { } last)
                        {
                            found.Add((first, last));
                        }

                        break;
                }
            }
            else if (element.Name == W + "instrText" && open.Count > 0)
            {
                open.Peek().instruction.Append(element.Value);
            }
        }

        return found;
    }

    /// <summary>
    /// Each paragraph's own w:textDirection, else its section's. A section's properties sit in
    /// the pPr of its last paragraph, the last section's at the end of the body.
    /// </summary>
    private static TextDirection?[] TextDirections(XElement body, List<XElement> paragraphs)
    {
        static TextDirection? Parse(XElement? element) =>
            Enum.TryParse<TextDirection>((string?)element?.Attribute(W + "val"), true, out var direction) ? direction : null;

        var directions = new TextDirection?[paragraphs.Count];
        var section = Parse(body.Element(W + "sectPr")?.Element(W + "textDirection"));
        for (var i = paragraphs.Count - 1; i >= 0; i--)
        {
            var pPr = paragraphs[i].Element(W + "pPr");
            if (pPr?.Element(W + "sectPr") is { } sectPr)
            {
                section = Parse(sectPr.Element(W + "textDirection"));
            }

            directions[i] = Parse(pPr?.Element(W + "textDirection")) ?? section;
        }

        return directions;
    }
}
