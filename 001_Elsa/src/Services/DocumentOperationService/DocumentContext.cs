namespace Elsa.Services.DocumentOperationService;

/// <summary>
/// The active document's context, as the add-in's services hold it.
/// </summary>
public static class DocumentContext
{
    /// <summary>
    /// The document operation service of the active Word window's renderer; null while the add-in
    /// is inactive or no document window is active.
    /// </summary>
    public static IDocumentOperationService? GetActiveDocumentOperationService()
    {
        return ThisAddIn.Instance?.GetAddinServices()?.ActiveWindowRenderer?.DocumentOperationService;
    }
}
