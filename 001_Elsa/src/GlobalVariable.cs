namespace Elsa;

/// <summary>
/// Values fixed when the add-in is built.
/// </summary>
public static class GlobalVariable
{
    /// <summary>
    /// The add-in's version, written into a new settings file.
    /// </summary>
    public const string ADDIN_VERSION = "1.0.0";
}
