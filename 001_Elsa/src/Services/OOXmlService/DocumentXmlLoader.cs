using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.OOXmlService;

/// <summary>
/// IXmlLoader over a Word document: its flat-OPC XML, and its file while the file holds what the
/// document shows (the document is saved).
/// </summary>
public sealed class DocumentXmlLoader : IXmlLoader
{
    private readonly Microsoft.Office.Interop.Word.Document _document;

    public DocumentXmlLoader(Microsoft.Office.Interop.Word.Document document)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
    }

    public Task<string> GetFlatXml(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(_document.WordOpenXML ?? string.Empty);
    }

    /// <summary>
    /// Null for a document never saved, or with changes not yet saved, whose file is not what the
    /// document shows.
    /// </summary>
    public Task<string?> TryGetSavedDocumentPathAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var path = _document.FullName;
        return Task.FromResult(_document.Saved && !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null);
    }
}
