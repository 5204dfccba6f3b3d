namespace Elsa.AutoUpdate;

/// <summary>
/// File names, folder names and the environment variables through which UpdateInstaller and
/// WordRestarter hand paths to the update scripts they generate.
/// </summary>
public static class AutoUpdateConfig
{
    /// <summary>
    /// The installer inside the unpacked update package.
    /// </summary>
    public const string InstallerFileName = "ElsaUpdateInstaller.exe";

    /// <summary>
    /// Every DLL of the unpacked package matching this is signature-checked before the install.
    /// </summary>
    public const string SignedDllSearchPattern = "*.dll";

    /// <summary>
    /// Script names in the temporary folder; {0} is a new GUID.
    /// </summary>
    public const string InstallScriptNameFormat = "ElsaUpdate_{0}.bat";

    public const string WaitScriptNameFormat = "ElsaRestartWord_{0}.bat";

    /// <summary>
    /// %LOCALAPPDATA%\Elsa\Logs: the add-in's log folder, also given to the installer.
    /// </summary>
    public const string AppDirName = "Elsa";

    public const string LogDirName = "Logs";

    /// <summary>
    /// The Word monitor's log in the temporary folder: prefix + yyyyMMdd_HHmmss + suffix.
    /// </summary>
    public const string WordMonitorLogFileNamePrefix = "ElsaWordMonitor_";

    public const string WordMonitorLogFileNameSuffix = ".log";

    public const string InstallerExeEnvVar = "ELSA_INSTALLER_EXE";

    public const string WordMonitorLogPathEnvVar = "ELSA_WORD_MONITOR_LOG";

    public const string LogDirEnvVar = "ELSA_LOG_DIR";

    public const string UpdateDataExtractDirEnvVar = "ELSA_UPDATE_DATA_DIR";

    public const string WordExePathEnvVar = "ELSA_WORD_EXE";
}
