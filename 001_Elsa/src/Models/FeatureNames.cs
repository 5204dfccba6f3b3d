namespace Elsa.Models;

/// <summary>
/// The feature names of an organisation's feature list as the service sends them, one per
/// <see cref="Feature"/> the add-in knows.
/// </summary>
public static class FeatureNames
{
    public const string ProofingAssist = "PROOFING_ASSIST";

    public const string VariantDetect = "VARIANT_DETECT";

    public const string MissedChangeDetect = "MISSED_CHANGE_DETECT";

    public const string DefinedTerm = "DEFINED_TERM";

    public const string ReferenceArticle = "REFERENCE_ARTICLE";

    public const string IndentFormatter = "INDENT_FORMATTER";

    public const string EnableOtel = "ENABLE_OTEL";

    public const string EnableSentry = "ENABLE_SENTRY";

    public const string EnableAutoUpdate = "ENABLE_AUTO_UPDATE";

    public const string DocumentCompare = "DOCUMENT_COMPARE";

    public const string LocalSearch = "LOCAL_SEARCH";

    public const string AuthorChanger = "AUTHOR_CHANGER";

    public const string InlineComment = "INLINE_COMMENT";

    public const string Hlink = "HLINK";

    public const string Outline = "OUTLINE";

    public const string BoxIntegration = "BOX_INTEGRATION";
}
