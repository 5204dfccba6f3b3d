/*
 * Turns a downloaded update zip into a detached installer script that keeps running after this
 * call returns. LaunchInstaller extracts the zip into a fresh temp directory and deletes the
 * download folder. It then requires the installer executable to exist and requires it and every
 * matching DLL to pass AuthenticodeVerifier.VerifyTrustedPublisher. Only then does it write a
 * batch script to the temp folder and start it. Paths reach the script through environment
 * variables rather than its text. The result is true once the process starts and false on any
 * failed check or exception; an exception also removes the extraction directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.AutoUpdate
{
    public static class UpdateInstaller
    {
        public static bool LaunchInstaller(PendingUpdate pendingUpdate, int wordProcessId, string? wordExePath)
        {
            string? extractDir = null;
            try
            {
                // A brand-new directory keeps ExtractToDirectory from meeting files that already
                // exist, which it does not overwrite.
                extractDir = PathUtil.CreateUniqueTempDirectory();
                ZipFile.ExtractToDirectory(pendingUpdate.ZipPath, extractDir);
                try
                {
                    // This must follow extraction because it removes the folder that holds the zip
                    // itself. Errors are swallowed so cleanup cannot stop the launch, and the step
                    // is skipped when GetDirectoryName returns null.
                    var downloadDataDir = Path.GetDirectoryName(pendingUpdate.ZipPath);
                    if (downloadDataDir != null) Directory.Delete(downloadDataDir, true);
                }
                catch { }

                var installerExe = Path.Combine(extractDir, AutoUpdateConfig.InstallerFileName);
                if (!File.Exists(installerExe))
                {
                    Logger?.LogError(AutoUpdateMessages.InstallerNotFoundInZipFormat, installerExe);
                    return false;
                }

                if (!AuthenticodeVerifier.VerifyTrustedPublisher(installerExe))
                {
                    Logger?.LogError(AutoUpdateMessages.AuthenticodeVerifyFailedInstallerExeFormat, installerExe);
                    return false;
                }
                // Each file matching SignedDllSearchPattern anywhere under the extraction tree
                // must pass the same check; the first failure returns false.
                foreach (var dll in Directory.GetFiles(extractDir, AutoUpdateConfig.SignedDllSearchPattern, SearchOption.AllDirectories))
                {
                    if (!AuthenticodeVerifier.VerifyTrustedPublisher(dll))
                    {
                        Logger?.LogError(AutoUpdateMessages.AuthenticodeVerifyFailedDllFormat, dll);
                        return false;
                    }
                }
                // A new Guid in the name gives every launch its own script file in the temp
                // folder.
                var scriptPath = Path.Combine(Path.GetTempPath(), string.Format(AutoUpdateConfig.InstallScriptNameFormat, Guid.NewGuid()));
                var localAppData = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    AutoUpdateConfig.AppDirName, AutoUpdateConfig.LogDirName);
                // One stamp from the local clock feeds both the monitor log file name and a script
                // line, so the two carry the same value.
                var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var wordMonitorLogPath = Path.Combine(
                    Path.GetTempPath(),
                    AutoUpdateConfig.WordMonitorLogFileNamePrefix + timestamp + AutoUpdateConfig.WordMonitorLogFileNameSuffix);

                // The script is built from constant lines in a fixed order. The only per-run
                // values in its text are the Word process id, passed twice to one format, and the
                // timestamp.
                var sb = new StringBuilder();
                sb.AppendLine(AutoUpdateMessages.BatchEchoOff);
                sb.AppendLine(AutoUpdateMessages.BatchChcp65001NoOutput);
                sb.AppendLine(AutoUpdateMessages.BatchUpdateInstallerStart);
                sb.AppendLine(string.Format(AutoUpdateMessages.BatchTasklistFindstrWordouiPidFormat, wordProcessId, wordProcessId));
                sb.AppendLine(AutoUpdateMessages.BatchIfNotErrorlevel1Goto);
                sb.AppendLine(AutoUpdateMessages.BatchTimeout1NoBreak);
                sb.AppendLine(AutoUpdateMessages.BatchGotoCheckExit);
                sb.AppendLine(AutoUpdateMessages.BatchSetErrorlevel0);
                sb.AppendLine(AutoUpdateMessages.BatchRmDirUpdateDataQ);
                sb.AppendLine(AutoUpdateMessages.BatchTimeout1NoBreakNul);
                sb.AppendLine(AutoUpdateMessages.BatchMkdirUpdateData);
                sb.AppendLine(AutoUpdateMessages.BatchMkdirUpdateLog);
                sb.AppendLine(AutoUpdateMessages.BatchXcopyUpdateInstallerAll);
                sb.AppendLine(AutoUpdateMessages.BatchStartMinWaitUpdateInstaller);
                sb.AppendLine(AutoUpdateMessages.BatchIfExitCodeGtr2);
                sb.AppendLine(AutoUpdateMessages.BatchUpdateInstallerDaemonStart + timestamp + AutoUpdateMessages.BatchConsentLogSuffix);
                sb.AppendLine(AutoUpdateMessages.BatchSetErrorlevel0);
                // The extra monitor lines and the WordExePath variable are added only when a Word
                // executable path was supplied.
                if (wordExePath != null)
                {
                    sb.AppendLine(AutoUpdateMessages.BatchWordMonitorDaemonStart);
                    sb.AppendLine(AutoUpdateMessages.BatchWordMonitorDaemonStart2);
                }
                sb.AppendLine(AutoUpdateMessages.BatchExit22);
                sb.AppendLine(AutoUpdateMessages.BatchWordCheckExit);
                sb.AppendLine(AutoUpdateMessages.BatchSetErrorlevel2);
                sb.AppendLine(AutoUpdateMessages.BatchCheckExit);
                File.WriteAllText(scriptPath, sb.ToString());

                // UseShellExecute must be false for the EnvironmentVariables set below to reach
                // the script.
                var psi = new ProcessStartInfo
                {
                    FileName = scriptPath,
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                psi.EnvironmentVariables[AutoUpdateConfig.InstallerExeEnvVar] = installerExe;
                psi.EnvironmentVariables[AutoUpdateConfig.WordMonitorLogPathEnvVar] = wordMonitorLogPath;
                psi.EnvironmentVariables[AutoUpdateConfig.LogDirEnvVar] = localAppData;
                psi.EnvironmentVariables[AutoUpdateConfig.UpdateDataExtractDirEnvVar] = extractDir;
                if (wordExePath != null)
                    psi.EnvironmentVariables[AutoUpdateConfig.WordExePathEnvVar] = wordExePath;
                // Process.Start does not wait, so true means the script started, not that
                // installation finished.
                Process.Start(psi);

                Logger?.LogInformation(AutoUpdateMessages.LogUpdateInstallerStartedFormat,
                    installerExe, wordProcessId, wordExePath != null);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, from extraction through Process.Start, lands here; the extraction
                // directory is removed if it had been created.
                Logger?.LogError(AutoUpdateMessages.LogUpdateInstallerStartFailedFormat, ex.Message, ex.StackTrace);
                if (extractDir != null)
                {
                    try { Directory.Delete(extractDir, true); } catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// Being expression-bodied, this calls CreateLogger on every access, and it may yield null,
        /// hence the ?. at each use.
        /// </summary>
        private static Microsoft.Extensions.Logging.ILogger? Logger => ElsaLogger.Instance.CreateLogger(nameof(UpdateInstaller));
    }
}
