using System.Collections.Generic;
using Elsa.Models;
using Elsa.Plugins.NumberingPlugin;

namespace Elsa.Services.NumberingMatcherService;

/// <summary>
/// One paragraph sent to FindNumberingsAsync. The list fields are null when the paragraph has no
/// list numbering, and are then left out of the request.
/// </summary>
public sealed class ParagraphMatchRequest
{
    public string Id { get; set; } = string.Empty;

    public string? Text { get; set; }

    /// <summary>
    /// The numbering the paragraph stands under (for example its article), null when unknown.
    /// </summary>
    public Numbering? Context { get; set; }

    public string? ListLabel { get; set; }

    public int? ListLevel { get; set; }

    public int? ListValue { get; set; }

    /// <summary>
    /// Asks the server to read the paragraph's own branch number as well.
    /// </summary>
    public bool ParseBranch { get; set; }
}

/// <summary>
/// The numberings found in one paragraph: each with its label information and its range in the
/// paragraph text, and the paragraph's own branch number when asked for.
/// </summary>
public sealed class ParagraphMatchResult
{
    public ParagraphMatchResult(
        string id,
        List<(Numbering Numbering, AnchorTextInformation Info, OffsetRange Range)> ranges,
        NumberingBranch? branch)
    {
        Id = id;
        Ranges = ranges;
        Branch = branch;
    }

    public string Id { get; }

    public List<(Numbering Numbering, AnchorTextInformation Info, OffsetRange Range)> Ranges { get; }

    public NumberingBranch? Branch { get; }
}

/// <summary>
/// An anchor whose target paragraph is to be resolved; the anchor carries the numbering, its
/// paragraph and its target.
/// </summary>
public sealed class ReferenceResolveRequest
{
    public ReferenceResolveRequest(string id, NumberingReferenceAnchor anchor)
    {
        Id = id;
        Anchor = anchor;
    }

    public string Id { get; }

    public NumberingReferenceAnchor Anchor { get; }
}

/// <summary>
/// The server's answer for one ReferenceResolveRequest; a field the server left out is null.
/// </summary>
public sealed class ReferenceResolveResult
{
    public ReferenceResolveResult(string id, string? targetParagraphId, int? oldStart, int? newStart, int? newLength)
    {
        Id = id;
        TargetParagraphId = targetParagraphId;
        OldStart = oldStart;
        NewStart = newStart;
        NewLength = newLength;
    }

    public string Id { get; }

    public string? TargetParagraphId { get; }

    public int? OldStart { get; }

    public int? NewStart { get; }

    public int? NewLength { get; }
}
