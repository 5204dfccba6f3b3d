namespace Elsa;

/// <summary>
/// Defaults of the add-in's stored data.
/// </summary>
public static class DataStore
{
    /// <summary>
    /// Settings-file prefix of the public product (the Mellatia build uses its own), stored
    /// without the trailing dash.
    /// </summary>
    public const string DefaultPrefix = Strings.Gemini;
}
