/*
 * Parses OOXml text into a document, passes it through a runtime fallback step, and logs a
 * snapshot of the document before and after that step. ParseWithRuntimeFallbackAsync calls the
 * parser service and stops if the result is null. Otherwise it hands the value to
 * ApplyRuntimeFallbackAsync, which can also be called directly with an already parsed document.
 * The snapshot logging reads only paragraphs and TOC ranges, and does nothing unless
 * information-level logging is enabled.
 */
using Elsa.Logging;
using Elsa.Models;
using Elsa.Services.OOXmlParserRuntimeFallbackService;
using Elsa.Services.OOXmlParserService;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using OOXmlParagraph = Elsa.Services.OOXmlParserService.OOXmlParagraph;

namespace Elsa.Services.OOXmlParsedDocumentProvider
{
    public sealed class OOXmlParsedDocumentProvider : IOOXmlParsedDocumentProvider
    {
        /// <summary>
        /// Taken from the shared ElsaLogger instance rather than injected, and nullable, so
        /// LogParsedDocSnapshot checks it with a null-conditional before use.
        /// </summary>
        private readonly ILogger? _logger;
        private readonly IOOXmlParserRuntimeFallbackService _ooxmlParserRuntimeFallbackService;
        private readonly IOOXmlParserService _ooxmlParserService;

        public OOXmlParsedDocumentProvider(
            IOOXmlParserService ooxmlParserService,
            IOOXmlParserRuntimeFallbackService ooxmlParserRuntimeFallbackService)
        {
            _ooxmlParserService = ooxmlParserService;
            _ooxmlParserRuntimeFallbackService = ooxmlParserRuntimeFallbackService;
            _logger = ElsaLogger.Instance.CreateLogger<OOXmlParsedDocumentProvider>();
        }

        public async Task<OOXmlDocument?> ParseWithRuntimeFallbackAsync(string xml, CancellationToken cancellationToken = default)
        {
            var parsed = await _ooxmlParserService.ParseOOXmlAsync(xml, cancellationToken).ConfigureAwait(false);
            // A null parse result is returned as null without running the fallback or logging any
            // snapshot.
            if (parsed == null)
            {
                return null;
            }

            return await ApplyRuntimeFallbackAsync(parsed.Value, cancellationToken).ConfigureAwait(false);
        }

        public async Task<OOXmlDocument> ApplyRuntimeFallbackAsync(
            OOXmlDocument parsed,
            CancellationToken cancellationToken = default)
        {
            // Logging the same snapshot before and after the fallback lets the log show how the
            // paragraph and TOC range counts changed.
            LogParsedDocSnapshot("parse-before-fallback", parsed);
            var result = await _ooxmlParserRuntimeFallbackService
                .ApplyRuntimeFallbackAsync(parsed)
                .ConfigureAwait(false);

            LogParsedDocSnapshot("parse-after-fallback", result);
            return result;
        }

        private void LogParsedDocSnapshot(string stage, OOXmlDocument doc)
        {
            // Returns early when the logger is null or Information is disabled, so the LINQ
            // previews below are never built in that case.
            if (_logger?.IsEnabled(LogLevel.Information) != true)
            {
                return;
            }

            // Null collections are treated as empty, so their counts log as zero instead of
            // throwing.
            var paragraphs = doc.Paragraphs ?? Array.Empty<OOXmlParagraph>();
            var tocRanges = doc.TocRanges ?? Array.Empty<OffsetRange>();
            // Previews are capped to keep the log line short: the first three TOC ranges as
            // Start-End, and the first five paragraphs that overlap any TOC range.
            var tocRangePreview = tocRanges
                .Take(3)
                .Select(r => $"{r.Start}-{r.End}")
                .ToList();
            var tocParagraphPreview = paragraphs
                .Where(paragraph => IsWithinAnyTocRange(paragraph, tocRanges))
                .Take(5)
                .Select(paragraph =>
                    $"{paragraph.ParaId}[{paragraph.Start}-{paragraph.End}]={Preview(paragraph.Text)}")
                .ToList();
            _logger.LogInformation(
                "parsed-doc-snapshot stage={Stage} paragraphs={ParagraphCount} tocRanges={TocRangeCount} tocRangePreview={TocRangePreview} tocParagraphPreview={TocParagraphPreview}",
                stage,
                paragraphs.Length,
                tocRanges.Length,
                string.Join(", ", tocRangePreview),
                string.Join(" || ", tocParagraphPreview));
        }

        private static bool IsWithinAnyTocRange(OOXmlParagraph paragraph, System.Collections.Generic.IReadOnlyList<OffsetRange> tocRanges)
        {
            // A paragraph with End not after Start, for example Start 10 and End 10, never counts
            // as inside a TOC range.
            if (tocRanges.Count == 0 || paragraph.End <= paragraph.Start)
            {
                return false;
            }

            var paragraphRange = new OffsetRange(paragraph.Start, paragraph.End);
            return tocRanges.Any(tocRange => tocRange.Intersects(paragraphRange));
        }

        private static string Preview(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            // Carriage returns, line feeds and vertical tabs become spaces so each preview stays
            // on one log line; text longer than 60 characters is cut to its first 60.
            var normalized = (text ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Replace("\v", " ").Trim();
            return normalized.Length <= 60 ? normalized : normalized.Substring(0, 60);
        }
    }
}
