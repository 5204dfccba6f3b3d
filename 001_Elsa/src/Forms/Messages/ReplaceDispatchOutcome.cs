/*
 * Outcomes of a replace dispatch, including a stale target mismatch.
 */
namespace Elsa.Forms.Messages;

public enum ReplaceDispatchOutcome
{
    None,
    Success,
    StaleTargetMismatch,
    Failed,
}
