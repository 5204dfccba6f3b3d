/*
 * Lint results carry a split range and a word; Level lists Error, Warning, Info.
 */
using Elsa.Models;

namespace Elsa.Plugins.LintPlugin;

public interface ILintResult {
    SplittedOffsetRange Range { get; }
    string Word { get; }
}

public enum Level {
    Error,
    Warning,
    Info
}
