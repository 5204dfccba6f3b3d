namespace Elsa;

/// <summary>
/// The wire names of the local Elsa server's numbering endpoints (NumberingMatcherService): paths,
/// JSON keys and fixed values.
/// </summary>
public static class ElsaConstant
{
    public const string ApplicationJson = "application/json";

    public const string NumberingMatcherPath = "/numbering/match";

    public const string ResolveReferencePath = "/numbering/resolve-references";

    public const string PlanRenumberPath = "/numbering/plan-renumber";

    /// <summary>
    /// The "app" value of a numbering-match request.
    /// </summary>
    public const string AppName = "elsa";

    public const string LangJa = "ja";

    public const string LangEn = "en";

    /// <summary>
    /// For every other locale.
    /// </summary>
    public const string LangDefault = "ja";

    // Response envelope: {"status": "ok" | ..., "error": "...", "body": {...}}
    public const string StatusJsonKey = "status";

    public const string StatusOk = "ok";

    public const string ErrorJsonKey = "error";

    public const string BodyJsonKey = "body";

    /// <summary>
    /// Put before the server's error text (or <see cref="InvalidResponseMessage"/>) in the
    /// exception raised for a response whose status is not ok.
    /// </summary>
    public const string ServerErrorMessagePrefix = "elsa-server error: ";

    public const string InvalidResponseMessage = "invalid response";

    public const string RenumberReferencesResultKey = "renumberReferences";

    public const string IdJsonKey = "id";

    public const string MatchesJsonKey = "matches";

    public const string NumberingJsonKey = "numbering";

    public const string InformationJsonKey = "information";

    public const string OffsetRangeJsonKey = "range";

    public const string StartJsonKey = "start";

    public const string EndJsonKey = "end";

    public const string SentenceJsonKey = "sentence";

    public const string ContinuationJsonKey = "continuation";

    public const string TargetParagraphJsonKey = "targetParagraph";

    public const string OldStartJsonKey = "oldStart";

    public const string NewStartJsonKey = "newStart";

    public const string NewLengthJsonKey = "newLength";

    // Numbering: {"jou": stage, "kou": stage, "gou": stage}; a stage is
    // {"number": {"text", "num"}, "isJou": bool, "branch": {"text", "num"}}.
    public const string NumberingJouJsonKey = "jou";

    public const string NumberingKouJsonKey = "kou";

    public const string NumberingGouJsonKey = "gou";

    public const string NumberingElementJsonKey = "number";

    public const string NumberingElementTextJsonKey = "text";

    public const string NumberingElementNumJsonKey = "num";

    public const string NumberingIsJouJsonKey = "isJou";

    public const string NumberingBranchJsonKey = "branch";

    // Label information: {"jou": element, "kou": element, "gou": element}; an element is
    // {"prefix", "numType", "branchType"} with a label type name as each type.
    public const string InformationJouJsonKey = "jou";

    public const string InformationKouJsonKey = "kou";

    public const string InformationGouJsonKey = "gou";

    public const string PrefixJsonKey = "prefix";

    public const string NumTypeJsonKey = "numType";

    public const string BranchTypeJsonKey = "branchType";

    public const string LabelTypeHankaku = "hankaku";

    public const string LabelTypeZenkaku = "zenkaku";

    public const string LabelTypeKanji = "kanji";
}
