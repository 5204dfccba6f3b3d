namespace Elsa.AutoUpdate;

/// <summary>
/// Texts of the update install (UpdateInstaller) and of the Word restart (WordRestarter): log
/// texts, dialog texts, and the lines of the batch scripts they write. The scripts read their
/// paths from the environment variables named in <see cref="AutoUpdateConfig"/>.
/// </summary>
public static class AutoUpdateMessages
{
    public const string InstallerNotFoundInZipFormat = "The update package has no installer at {InstallerPath}";

    public const string AuthenticodeVerifyFailedInstallerExeFormat = "The installer is not signed by the trusted publisher: {InstallerPath}";

    public const string AuthenticodeVerifyFailedDllFormat = "A library of the update package is not signed by the trusted publisher: {DllPath}";

    public const string LogUpdateInstallerStartedFormat = "Update script started for {InstallerPath}; Word process {WordProcessId}; Word restarted afterwards: {RestartWord}";

    public const string LogUpdateInstallerStartFailedFormat = "The update script could not be started: {Message} {StackTrace}";

    /// <summary>
    /// The restart question: prefix + product name + suffix.
    /// </summary>
    public const string RestartConfirmBodyPrefix = "Word is restarted to finish updating ";

    public const string RestartConfirmBodySuffix = ". Unsaved documents can be saved before Word closes. Restart Word now?";

    public const string RestartConfirmCaption = "Restart Word";

    public const string RestartFailedBody = "Word could not be restarted. Please close Word and start it again.";

    public const string RestartFailedCaption = "Restart failed";

    // Batch lines. Both scripts first wait until the Word process whose id they were given has
    // exited: the tasklist line leaves errorlevel 0 once no line of the list holds that id.

    public const string BatchEchoOff = "@echo off";

    public const string BatchChcp65001NoOutput = "chcp 65001 > nul";

    public const string BatchWaitWordStart = "echo Waiting for Word to close.";

    /// <summary>
    /// The label the wait loop returns to.
    /// </summary>
    public const string BatchUpdateInstallerStart = ":check_exit";

    /// <summary>
    /// {0} and {1} are both the Word process id.
    /// </summary>
    public const string BatchTasklistFindstrWordouiPidFormat = "tasklist /FI \"PID eq {0}\" /NH 2>nul | find /C \" {1} \" | findstr /X \"0\" > nul";

    public const string BatchIfNotErrorlevel1Goto = "if not errorlevel 1 goto word_exited";

    public const string BatchTimeout1NoBreak = "timeout /t 1 /nobreak";

    /// <summary>
    /// Loops back while Word runs; the label after it is where the loop leaves to.
    /// </summary>
    public const string BatchGotoCheckExit = "goto check_exit\r\n:word_exited";

    public const string BatchSetErrorlevel0 = "ver > nul";

    public const string BatchRmDirUpdateDataQ = "rmdir /s /q \"%LOCALAPPDATA%\\Elsa\\UpdateData\" 2> nul";

    public const string BatchTimeout1NoBreakNul = "timeout /t 1 /nobreak > nul";

    public const string BatchMkdirUpdateData = "mkdir \"%LOCALAPPDATA%\\Elsa\\UpdateData\"";

    public const string BatchMkdirUpdateLog = "if not exist \"%ELSA_LOG_DIR%\" mkdir \"%ELSA_LOG_DIR%\"";

    /// <summary>
    /// Keeps a copy of the whole package for the installer's daemon step.
    /// </summary>
    public const string BatchXcopyUpdateInstallerAll = "xcopy /e /i /y /q \"%ELSA_UPDATE_DATA_DIR%\" \"%LOCALAPPDATA%\\Elsa\\UpdateData\" > nul";

    /// <summary>
    /// A short wait, then the installer, waited for: its exit code is the errorlevel after it.
    /// </summary>
    public const string BatchStartMinWaitUpdateInstaller = "timeout /t 1 /nobreak > nul & start \"\" /wait \"%ELSA_INSTALLER_EXE%\"";

    /// <summary>
    /// An exit code above 2 is a failed install: the daemon step and the Word restart are skipped.
    /// </summary>
    public const string BatchIfExitCodeGtr2 = "if %errorlevel% gtr 2 goto word_check_exit";

    /// <summary>
    /// The installer's daemon step, logging to ELSA_LOG_DIR: prefix + yyyyMMdd_HHmmss + suffix.
    /// </summary>
    public const string BatchUpdateInstallerDaemonStart = "start \"\" /min cmd /c \"\"%LOCALAPPDATA%\\Elsa\\UpdateData\\" + AutoUpdateConfig.InstallerFileName + "\" --daemon > \"%ELSA_LOG_DIR%\\update_daemon_";

    public const string BatchConsentLogSuffix = "_consent.log\" 2>&1\"";

    public const string BatchWordMonitorDaemonStart = "echo Starting Word again.";

    public const string BatchWordMonitorDaemonStart2 = "start \"\" \"%ELSA_WORD_EXE%\" >> \"%ELSA_WORD_MONITOR_LOG%\" 2>&1";

    public const string BatchExit22 = "exit /b 0";

    public const string BatchWordCheckExit = ":word_check_exit";

    public const string BatchSetErrorlevel2 = "cmd /c exit 2";

    public const string BatchCheckExit = "exit /b %errorlevel%";

    /// <summary>
    /// A short wait, then Word: prefix + WINWORD.EXE path + <see cref="BatchQuotedArgSuffix"/>.
    /// </summary>
    public const string BatchStartMinWaitStartWord = "timeout /t 1 /nobreak > nul & start \"\" \"";

    public const string BatchQuotedArgSuffix = "\"";

    /// <summary>
    /// Leaves the script with errorlevel 0 and deletes it: prefix + script path +
    /// <see cref="BatchQuotedArgSuffix"/>.
    /// </summary>
    public const string BatchExit0 = "(goto) 2> nul & del /q \"";
}
