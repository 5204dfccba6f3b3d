namespace Elsa;

/// <summary>
/// Names and log texts of the settings file (Settings/Services/SettingsService and SettingsFileWriter).
/// </summary>
internal static partial class Strings
{
    /// <summary>
    /// The settings folder under the local application-data folder.
    /// </summary>
    public const string AppDataFolderName = "Elsa";

    /// <summary>
    /// Settings-file prefixes: "gemini-settings.json" for the public product, "mellatia-settings.json"
    /// in Mellatia mode.
    /// </summary>
    public const string Gemini = "gemini";

    public const string Mellatia = "mellatia";

    public const string Dash = "-";

    public const string SettingsJsonExtension = "settings.json";

    /// <summary>
    /// Version written into a new settings file.
    /// </summary>
    public const string CurrentVersion = GlobalVariable.ADDIN_VERSION;

    /// <summary>
    /// The text a stored boolean setting has when it is on, compared in lower case.
    /// </summary>
    public const string True = "true";

    /// <summary>
    /// Logger category of the settings service.
    /// </summary>
    public const string SettingsString = "Settings";

    public const string MigrationCompleted = "Settings migrated to the JSON settings file";

    /// <summary>
    /// Message templates; the arguments are the setting's key or name, then the error message.
    /// </summary>
    public const string DeserializeObjectFailedLogPrefix = "Failed to read setting {Key}: {Error}";

    public const string SerializeObjectFailedLogPrefix = "Failed to store setting {Key}: {Error}";

    public const string SavePropertyFailedLogPrefix = "Failed to save setting {Name}: {Error}";

    public const string DefaultSettingsCreateFailedLogPrefix = "Failed to create the settings file: {Error}";

    public const string SettingsWriteFailedLogPrefix = "Failed to write the settings file: {Error}";
}
