/*
 * Restart outcomes: the restart was cancelled, or no installer was found.
 */
namespace Elsa.AutoUpdate;

public enum RestartResult
{
    Canceled,
    InstallerNotFound,
}
