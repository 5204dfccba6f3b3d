/*
 * Lists nine help popup kinds; Macro is first and so the default.
 */
namespace Elsa.Forms.ZenlalioMacroForm;

public enum ZenlalioHelpPopupKind
{
    Macro,
    Rank,
    Reindex,
    ContractClause,
    ContractClauseReverse,
    DeleteLineBreaks,
    DisableTrackFormatting,
    ConfigureRank,
    RepairNumberingRanks,
}
