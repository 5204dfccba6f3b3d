using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
namespace Elsa.Services.SimilarArticleContextService;

/// <summary>
/// Interface for a service that builds similar article context.
/// </summary>
public interface ISimilarArticleContextService
{
    /// <summary>
    /// Tries to build similar article context from the specified selection.
    /// </summary>
    /// <param name="selection">The user selection to analyze.</param>
    /// <param name="services">Document services for accessing the document.</param>
    /// <param name="chunks">Document chunks with similarity data.</param>
    /// <returns>SimilarArticleContext if similar content is found; otherwise, null.</returns>
    SimilarArticleContext? TryBuildContext(
        Microsoft.Office.Interop.Word.Selection? selection,
        Elsa.Services.AddinServices.DocumentServices services,
        IReadOnlyList<Elsa.Models.DocumentChunk> chunks);
}
