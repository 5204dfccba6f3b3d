/*
 * Restarts the running Word instance, optionally through a pending update's installer.
 * ShowRestartDialog asks the user in a Yes/No box, and only on Yes calls RestartWord. RestartWord
 * first checks TryQuitWord, then reads Word's process ID and executable path, and passes both to
 * either the update installer or a temporary batch script. It then asks Word to quit with a save
 * prompt. A null result means the hand-off was started, and any other value gives the reason it
 * was not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using Elsa.Configuration;
using Elsa.Services.AppAdaptor;
using Elsa.Windows;

namespace Elsa.AutoUpdate
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Wordを再起動する
    /// </summary>
    public static partial class WordRestarter
    {
        /// <summary>
        /// 確認ダイアログを表示し、ユーザーが了承した場合にWordを再起動する。
        /// 内部でWord.Application.Quit()を呼ぶため、再起動前にドキュメント保存ダイアログが表示される場合がある。
        /// </summary>
        /// <param name="application">現在のWordアプリケーション</param>
        /// <returns>再起動を開始した場合 null、それ以外は結果</returns>
        public static RestartResult? ShowRestartDialog(Word.Application application, PendingUpdate? pendingUpdate = null)
        {
            var productName = FeatureConfiguration.ProductName;
            var result = MessageBox.Show(
                AutoUpdateMessages.RestartConfirmBodyPrefix + productName + AutoUpdateMessages.RestartConfirmBodySuffix,
                AutoUpdateMessages.RestartConfirmCaption,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            // Any answer other than Yes, including closing the box, counts as a cancel, and
            // nothing is quit or started.
            if (result != MessageBoxResult.Yes) return RestartResult.Canceled;

            return RestartWord(application, pendingUpdate);
        }

        /// <summary>
        /// 現在のWordを終了し、Wordを再起動する
        /// </summary>
        /// <param name="application">現在のWordアプリケーション</param>
        /// <returns>再起動を開始した場合 null、それ以外は結果</returns>
        public static RestartResult? RestartWord(Word.Application application, PendingUpdate? pendingUpdate = null)
        {
            try
            {
                // A false result stops here before any helper process is launched, so Word keeps
                // running.
                if (!TryQuitWord(application)) return RestartResult.Canceled;

                // The ID and path are read from the live Application object, so both must be read
                // before the Quit call below.
                var processId = GetWordProcessId(application);
                var wordExePath = Path.Combine(application.Path, WordConst.WordExeFileName);

                if (pendingUpdate != null)
                {
                    // With an update pending, the installer receives the ID and Word path instead
                    // of the batch script. If the installer cannot be launched, Word is left open.
                    var launched = UpdateInstaller.LaunchInstaller(pendingUpdate, processId, wordExePath);
                    if (!launched)
                        return RestartResult.InstallerNotFound;
                }
                else
                {
                    StartWaitScript(processId, wordExePath);
                }

                // Quit comes last, after the helper is already running.
                application.Quit(Word.WdSaveOptions.wdPromptToSaveChanges);
                return null;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including one from Quit, shows a warning and
                // is reported as Canceled rather than propagating.
                MessageBox.Show(
                    AutoUpdateMessages.RestartFailedBody,
                    AutoUpdateMessages.RestartFailedCaption,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return RestartResult.Canceled;
            }
        }

        private static void StartWaitScript(int waitForProcessId, string newWordExePath)
        {
            // A new GUID in the file name gives each call its own script in the temp folder.
            var scriptPath = Path.Combine(Path.GetTempPath(), string.Format(AutoUpdateConfig.WaitScriptNameFormat, Guid.NewGuid()));
            var sb = new StringBuilder();
            sb.AppendLine(AutoUpdateMessages.BatchEchoOff);
            sb.AppendLine(AutoUpdateMessages.BatchWaitWordStart);
            sb.AppendLine(AutoUpdateMessages.BatchUpdateInstallerStart);
            // The process ID fills both placeholders of the format string.
            sb.AppendLine(string.Format(AutoUpdateMessages.BatchTasklistFindstrWordouiPidFormat, waitForProcessId, waitForProcessId));
            sb.AppendLine(AutoUpdateMessages.BatchIfNotErrorlevel1Goto);
            sb.AppendLine(AutoUpdateMessages.BatchTimeout1NoBreak);
            sb.AppendLine(AutoUpdateMessages.BatchGotoCheckExit);
            sb.AppendLine(AutoUpdateMessages.BatchSetErrorlevel0);
            sb.AppendLine(AutoUpdateMessages.BatchWordMonitorDaemonStart);
            sb.AppendLine(AutoUpdateMessages.BatchStartMinWaitStartWord + newWordExePath + AutoUpdateMessages.BatchQuotedArgSuffix);
            // The script's own path is written into its last line.
            sb.AppendLine(AutoUpdateMessages.BatchExit0 + scriptPath + AutoUpdateMessages.BatchQuotedArgSuffix);
            File.WriteAllText(scriptPath, sb.ToString());
            // Shell execution is off, so CreateNoWindow takes effect and the script runs without a
            // console window.
            var psi = new ProcessStartInfo
            {
                FileName = scriptPath,
                CreateNoWindow = true,
                UseShellExecute = false
            };
            Process.Start(psi);
        }

        internal static int GetWordProcessId(Word.Application app)
        {
            try
            {
                var adaptor = new AppAdaptor(app);
                var activeWindow = adaptor.TryGetActiveWindow();
                if (activeWindow == null)
                    return Process.GetCurrentProcess().Id;
                // The window handle is mapped to the ID of the process that owns it. The call's
                // return value is not checked.
                Win32.GetWindowThreadProcessId(new IntPtr(activeWindow.Hwnd), out uint pid);
                return (int)pid;
            }
            catch
            {
                // Any failure in the lookup falls back to the current process ID, so callers
                // always get a number.
                return Process.GetCurrentProcess().Id;
            }
        }
    }
}
