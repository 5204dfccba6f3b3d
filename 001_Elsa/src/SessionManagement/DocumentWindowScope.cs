using System.Collections.Generic;
using System.Linq;

namespace Elsa.SessionManagement;

/// <summary>
/// The Word windows that belong to one document's session, so that what is kept per window (the
/// Mellatia saved context) is kept for each window showing the document.
/// </summary>
public static class DocumentWindowScope
{
    /// <summary>
    /// The document's window handles, each once and without 0; when none could be read, the window
    /// the request came from (as MellatiaSavedContextLoader falls back to the active window).
    /// </summary>
    public static IReadOnlyList<int> GetWindowHwndsForDocumentScope(IEnumerable<int> windowHandles, int? sourceHwnd)
    {
        var hwnds = windowHandles.Where(hwnd => hwnd != 0).Distinct().ToList();
        if (hwnds.Count == 0 && sourceHwnd is { } source && source != 0)
            hwnds.Add(source);
        return hwnds;
    }
}
