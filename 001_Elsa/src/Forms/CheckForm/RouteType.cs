/*
 * Nine check-form routes, with Dashboard first and so the default.
 */
namespace Elsa.Forms.CheckForm;

public enum RouteType
{
    Dashboard,
    OrthographicVariation,
    MissedCorrection,
    UnusedDefinition,
    Definition,
    UnlinkedNumberingAnchors,
    YoujiyougoCheck,
    NotationUnify,
    LawNameCheck,
}
