using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elsa.Forms.Messages;
using Elsa.Models;
using Elsa.Services.OOXmlParsedDocumentProvider;
using Elsa.Services.OOXmlParserRuntimeFallbackService;
using Elsa.Services.OOXmlParserService;
using Document = Microsoft.Office.Interop.Word.Document;
using OOXmlParagraph = Elsa.Services.OOXmlParserService.OOXmlParagraph;

namespace Elsa.Services.IndentFormatterService;

/// <summary>
/// Sets the indents of one document's numbered paragraphs by their numbering type. The document's
/// OOXML is parsed; each paragraph (outside the tables of contents) whose recognised numbering is
/// of an item's type (NumberingType as the parser's JSON writes it, "jou", "paragraph_decimal")
/// takes the item's left indent and its special indent (first line, or hanging when the type is
/// "hanging"), each left as it is when null. Values are in the item's unit: "mm", "pt", or else
/// characters, a character being as wide as the font size where the paragraph starts.
/// </summary>
public sealed class IndentFormatterService : IIndentFormatterService
{
    private const float PointsPerMillimeter = 72f / 25.4f;

    private readonly Document _document;
    private readonly IOOXmlParsedDocumentProvider _parsedDocumentProvider;

    public IndentFormatterService(Document document)
    {
        _document = document;
        _parsedDocumentProvider = new OOXmlParsedDocumentProvider.OOXmlParsedDocumentProvider(
            new OOXmlParserService.OOXmlParserService(), new OOXmlParserRuntimeFallbackService.OOXmlParserRuntimeFallbackService(() => document));
    }

    public async Task ApplyIndentSettingsAsync(IReadOnlyList<ApplyIndentSettingsItem> items)
    {
        var parsed = await _parsedDocumentProvider.ParseWithRuntimeFallbackAsync(_document.WordOpenXML);
        var tocRanges = parsed?.TocRanges ?? Array.Empty<OffsetRange>();
        foreach (var paragraph in parsed?.Paragraphs ?? Array.Empty<OOXmlParagraph>())
        {
            if (paragraph.NumberingDetection is not { } detection
                || tocRanges.Any(range => range.Intersects(new OffsetRange(paragraph.Start, paragraph.End))))
            {
                continue;
            }

            foreach (var item in items.Where(item => IsName(item.NumberingType, detection.Type.ToString())))
            {
                var format = _document.Range(paragraph.Start, paragraph.End).ParagraphFormat;
                var characterWidth = _document.Range(paragraph.Start, paragraph.Start).Font.Size;
                if (item.IndentLeft is { } left)
                {
                    format.LeftIndent = ToPoints(left, item.IndentUnit, characterWidth);
                }

                if (item.SpecialIndent is { } special)
                {
                    var hanging = IsName(item.SpecialIndentType, nameof(SpecialIndentKind.Hanging));
                    format.FirstLineIndent = ToPoints(hanging ? -special : special, item.IndentUnit, characterWidth);
                }
            }
        }
    }

    /// <summary>
    /// Nothing is held that needs releasing.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// A snake_case value read as SnakeToCamelEnumConverter reads it: underscores and case ignored.
    /// </summary>
    private static bool IsName(string? value, string name)
        => string.Equals(value?.Replace("_", string.Empty), name, StringComparison.OrdinalIgnoreCase);

    private static float ToPoints(float value, string unit, float characterWidth) => unit switch
    {
        "mm" => value * PointsPerMillimeter,
        "pt" => value,
        _ => value * characterWidth,
    };
}
