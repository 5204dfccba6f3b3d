namespace Elsa.Plugins.LintPlugin;

/// <summary>
/// The kinds of the lint plugin's findings, as the check routes show them. A definition nothing
/// refers to is both a Definition and an UnusedDefinition.
/// </summary>
[System.Flags]
public enum LintKinds
{
    NgWord = 1,
    Inconsistency = 2,
    Definition = 4,
    UnusedDefinition = 8,
    UndefinedReferrer = 16,
    All = NgWord | Inconsistency | Definition | UnusedDefinition | UndefinedReferrer,
}
