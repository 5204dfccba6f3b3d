/*
 * Parses OOXML text and applies a runtime fallback, either in one call with a nullable result or
 * to a document that is already parsed.
 */
using System.Threading;
using System.Threading.Tasks;
using Elsa.Services.OOXmlParserService;

namespace Elsa.Services.OOXmlParsedDocumentProvider;

public interface IOOXmlParsedDocumentProvider
{
    Task<OOXmlDocument?> ParseWithRuntimeFallbackAsync(
        string xml,
        CancellationToken cancellationToken = default);

    Task<OOXmlDocument> ApplyRuntimeFallbackAsync(
        OOXmlDocument parsed,
        CancellationToken cancellationToken = default);
}
