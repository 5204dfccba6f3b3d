namespace Elsa.Plugins.LintPlugin;

/// <summary>
/// Names the lint plugin's pieces use.
/// </summary>
public static class Constants
{
    /// <summary>
    /// The logger name of the NG-word popovers.
    /// </summary>
    public const string NgWordLoggerName = "NgWordPopover";
}
