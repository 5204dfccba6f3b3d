using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;

namespace CleanupCustomAction
{
    /// <summary>
    /// Custom Action for cleaning up Elsa user data during uninstall
    /// </summary>
    [RunInstaller(true)]
    public class CleanupAction : Installer
    {
        /// <summary>
        /// Called during uninstallation
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            // Every failure is swallowed, so a problem in the base uninstall or in cleanup never
            // rolls back or blocks removal of the product.
            try
            {
                // Call base first
                base.Uninstall(savedState);
                
                // Cleanup Elsa user data
                CleanupElsaUserData();
            }
            catch (Exception)
            {
                // Don't fail uninstall
            }
        }

        /// <summary>
        /// Cleans up Elsa user data including settings and preferences
        /// </summary>
        private void CleanupElsaUserData()
        {
            // Cleanup Elsa Registry Settings
            CleanupRegistry();

            // Cleanup Elsa Settings Files
            CleanupFiles();
        }

        /// <summary>
        /// Cleans up Elsa-related registry entries for current user
        /// </summary>
        private void CleanupRegistry()
        {
            // Only the current user's hive is touched, so data of other profiles on the machine
            // remains.
            try
            {
                // Recursively delete Elsa registry keys for current user
                using (var softwareKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\NORSADEX", true))
                {
                    // Null means the parent key never existed, so there is nothing to delete.
                    if (softwareKey != null)
                    {
                        // Recursively delete the Elsa subkey and all its contents
                        softwareKey.DeleteSubKeyTree("Elsa", false);
                        
                        // If NORSADEX key is empty after deletion, remove it too
                        if (softwareKey.SubKeyCount == 0 && softwareKey.ValueCount == 0)
                        {
                            // The open handle is still held here; DeleteSubKey with false does not
                            // throw if the key is missing.
                            Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(@"Software\NORSADEX", false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Don't fail
            }
        }

        /// <summary>
        /// Cleans up Elsa settings files from user AppData
        /// </summary>
        private void CleanupFiles()
        {
            // One try covers both folders, so if deleting the roaming folder throws, the local
            // folder is left in place.
            try
            {
                // Cleanup files in ApplicationData (Roaming)
                string appDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "Elsa");

                // Exists returns false on errors such as denied access, so such a folder is
                // skipped silently.
                if (Directory.Exists(appDataPath))
                {
                    // Recursive delete throws on a locked or read-only file, which ends the whole
                    // file cleanup.
                    Directory.Delete(appDataPath, true); // true = recursive delete
                }

                // Cleanup files in LocalApplicationData (Local)
                string localAppDataPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Elsa");

                if (Directory.Exists(localAppDataPath))
                {
                    Directory.Delete(localAppDataPath, true);
                }
            }
            catch (Exception)
            {
                // Don't fail
            }
        }
    }
}
