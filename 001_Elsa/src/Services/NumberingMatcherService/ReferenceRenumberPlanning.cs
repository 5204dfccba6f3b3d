/*
 * Two immutable carriers that only store constructor arguments in get-only properties: a request
 * pairing an id with a reference anchor and its current text, and a plan giving an id, replacement
 * text, a target paragraph id and an optional numbering.
 */
using Elsa.Models;
using Elsa.Plugins.NumberingPlugin;

namespace Elsa.Services.NumberingMatcherService;

public sealed class ReferenceRenumberRequest
{
    public ReferenceRenumberRequest(string id, NumberingReferenceAnchor anchor, string currentText)
    {
        this.Id = id;
        this.Anchor = anchor;
        this.CurrentText = currentText;
    }

    public string Id { get; }

    public NumberingReferenceAnchor Anchor { get; }

    public string CurrentText { get; }
}

public sealed class ReferenceRenumberPlan
{
    public ReferenceRenumberPlan(string id, string replacementText, string targetParagraphId, Numbering? targetNumbering)
    {
        this.Id = id;
        this.ReplacementText = replacementText;
        this.TargetParagraphId = targetParagraphId;
        this.TargetNumbering = targetNumbering;
    }

    public string Id { get; }
    public string ReplacementText { get; }
    public string TargetParagraphId { get; }
    /// <summary>
    /// Declared nullable, so a plan may carry no numbering; readers must check for null before use.
    /// </summary>
    public Numbering? TargetNumbering { get; }
}
