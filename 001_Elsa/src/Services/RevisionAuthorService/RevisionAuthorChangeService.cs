using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Services.RevisionAuthorService;

/// <summary>
/// Lists and renames the authors of a document's tracked changes and comments. Word keeps a tracked
/// change's author read-only, so the rename goes through the document's Open XML: the author of each
/// matching revision mark (w:ins, w:del, formatting changes, ...) and comment is rewritten, and the
/// XML is put back over the document's content with tracking off, so that putting it back is not
/// itself tracked.
/// </summary>
public sealed class RevisionAuthorChangeService
{
    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    private static readonly XName AuthorAttribute = W + "author";
    private static readonly XName DateAttribute = W + "date";
    private static readonly XName InitialsAttribute = W + "initials";

    /// <summary>
    /// The elements that carry a tracked change's author.
    /// </summary>
    private static readonly HashSet<string> RevisionElementNames = new(StringComparer.Ordinal)
    {
        "ins", "del", "moveFrom", "moveTo", "rPrChange", "pPrChange", "sectPrChange", "tblPrChange",
        "tblGridChange", "trPrChange", "tcPrChange", "numberingChange", "cellIns", "cellDel", "cellMerge"
    };

    private const string CommentElementName = "comment";

    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(RevisionAuthorChangeService));

    /// <summary>
    /// The authors of the document's tracked changes and comments, each once, in name order; with
    /// <paramref name="minutesAgo"/>, only of those made within that many minutes.
    /// </summary>
    public IReadOnlyList<string> GetAuthors(Document document, int? minutesAgo)
    {
        var package = XDocument.Parse(document.WordOpenXML, LoadOptions.PreserveWhitespace);
        return AuthoredElements(package, minutesAgo)
            .Select(element => (string)element.Attribute(AuthorAttribute))
            .Distinct(StringComparer.Ordinal)
            .OrderBy(author => author, StringComparer.CurrentCulture)
            .ToList();
    }

    /// <summary>
    /// Gives the tracked changes and comments of <paramref name="targetAuthors"/> (within
    /// <paramref name="minutesAgo"/> minutes, when given) the author <paramref name="newAuthor"/>;
    /// the comments also take <paramref name="initials"/> when given (a tracked change has none).
    /// Returns how many were renamed; with none, the document is left as it was.
    /// </summary>
    public int ReplaceAuthors(Document document, string[] targetAuthors, string newAuthor, string? initials, int? minutesAgo)
    {
        var targets = new HashSet<string>(targetAuthors, StringComparer.Ordinal);
        var package = XDocument.Parse(document.WordOpenXML, LoadOptions.PreserveWhitespace);
        var renamed = AuthoredElements(package, minutesAgo)
            .Where(element => targets.Contains((string)element.Attribute(AuthorAttribute)))
            .ToList();
        if (renamed.Count == 0)
        {
            return 0;
        }

        foreach (var element in renamed)
        {
            element.SetAttributeValue(AuthorAttribute, newAuthor);
            if (element.Name.LocalName == CommentElementName && !string.IsNullOrEmpty(initials))
            {
                element.SetAttributeValue(InitialsAttribute, initials);
            }
        }

        var xml = (package.Declaration?.ToString() ?? string.Empty) + package.ToString(SaveOptions.DisableFormatting);
        var tracking = document.TrackRevisions;
        document.TrackRevisions = false;
        try
        {
            document.Content.InsertXML(xml);
        }
        finally
        {
            document.TrackRevisions = tracking;
        }

        _logger.LogInformation("Renamed the author of {Count} revisions and comments", renamed.Count);
        return renamed.Count;
    }

    /// <summary>
    /// Revision marks and comments with an author, in every part of the package; with
    /// <paramref name="minutesAgo"/>, only those dated within that many minutes (an undated one is
    /// left out then).
    /// </summary>
    private static IEnumerable<XElement> AuthoredElements(XDocument package, int? minutesAgo)
    {
        var since = minutesAgo is null ? (DateTime?)null : DateTime.UtcNow.AddMinutes(-minutesAgo.Value);
        return package.Descendants()
            .Where(element => element.Name.Namespace == W
                && (RevisionElementNames.Contains(element.Name.LocalName) || element.Name.LocalName == CommentElementName)
                && !string.IsNullOrEmpty((string)element.Attribute(AuthorAttribute)))
            .Where(element => since is null || MadeSince(element, since.Value));
    }

    private static bool MadeSince(XElement element, DateTime sinceUtc)
    {
        return DateTime.TryParse((string)element.Attribute(DateAttribute), CultureInfo.InvariantCulture,
                   DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date)
               && date >= sinceUtc;
    }

    /// <summary>
    /// A tracked change the page is asked about after a rename (RevisionAuthorChangeForm reports none
    /// yet): its id and the text it holds.
    /// </summary>
    public sealed class UnifiedRevisionConflict
    {
        public string Id { get; set; } = string.Empty;

        public string Content { get; set; } = string.Empty;
    }
}
