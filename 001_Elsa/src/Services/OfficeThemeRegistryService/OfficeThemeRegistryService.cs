/*
 * Reads the Office and Windows theme settings from the current user's registry and, while
 * monitoring, raises an event when either key changes. Each theme query opens its key, reads a
 * four-byte DWORD and closes the key again. StartMonitoring runs a background thread that opens
 * both keys, arms change notifications on two events and polls them about once a second. When an
 * event is signaled, the thread raises OfficeThemeChanged with freshly read values and then closes
 * and re-arms the handles. The four handle fields are shared between that thread and
 * StopMonitoring, which cancels the token and closes the handles under the lock; Dispose stops
 * monitoring and disposes the token source.
 */
using System;
using System.Threading;
using DomainWord = Microsoft.Office.Interop.Word;

namespace Elsa.Services.OfficeThemeRegistryService
{
    public class OfficeThemeRegistryService : IOfficeThemeRegistryService, IDisposable
    {
        private readonly DomainWord.Application applicationWord;
        private CancellationTokenSource theCancellationTokenSource;
        private bool disposed;
        private bool isMonitoring;
        private Thread registryMonitoringThread;
        private readonly object theLockObject = new object();
        private event EventHandler<OfficeThemeChangedEventArgs> onOfficeThemeChanged;
        /// <summary>
        /// A handle field holding zero means it is not open. HandleRegistryChanges sets each field
        /// back to zero after closing it, so closing twice is harmless.
        /// </summary>
        private IntPtr eventHandleOffice = IntPtr.Zero;
        private IntPtr keyHandleOffice = IntPtr.Zero;
        private IntPtr eventHandleSystem = IntPtr.Zero;
        private IntPtr keyHandleSystem = IntPtr.Zero;

        public event EventHandler<OfficeThemeChangedEventArgs> OfficeThemeChanged
        {
            add => onOfficeThemeChanged += value;
            remove => onOfficeThemeChanged -= value;
        }

        public bool IsMonitoring
        {
            get
            {
                lock (theLockObject)
                {
                    return isMonitoring;
                }
            }
        }

        public OfficeThemeRegistryService(DomainWord.Application application)
        {
            this.applicationWord = application;
        }

        /// <summary>
        /// True only when the Office PreferredTheme value is a DWORD equal to 4. A missing key, a
        /// missing value or another type gives false.
        /// </summary>
        public bool GetCurrentOfficeTheme()
        {
            var registryPath = GetOfficeRegistryPath();
            return CheckThemeKeyValue(registryPath, "PreferredTheme");
        }

        /// <summary>
        /// True when AppsUseLightTheme is 0, that is, when the light app theme is off. A missing or
        /// non-DWORD value gives false.
        /// </summary>
        public bool GetCurrentSystemTheme()
        {
            const string registryPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize";
            return CheckThemeKeyValue(Elsa.Windows.Win32.HKEY_CURRENT_USER, registryPath, "AppsUseLightTheme");
        }

        /// <summary>
        /// Determines the effective theme: when the office PreferredTheme is 0x06 (follow the system), the Windows apps theme decides; otherwise the office theme.
        /// </summary>
        public bool IsCurrentThemeDark()
        {
            // Both values are read even though only one is returned. Example: PreferredTheme 6
            // returns the system result, while PreferredTheme 4 returns true whatever the system
            // says.
            var isOfficeThemeDark = GetCurrentOfficeTheme();
            var isSystemThemeDark = GetCurrentSystemTheme();
            if (IsOfficePreferredThemeSet())
            {
                return isSystemThemeDark;
            }
            return isOfficeThemeDark;
        }

        public void StartMonitoring()
        {
            Thread previousThread;
            lock (theLockObject)
            {
                // A previous thread is taken only when monitoring is off, meaning it was stopped
                // or failed and may still be running its cleanup.
                previousThread = isMonitoring ? null : registryMonitoringThread;
            }

            // A stopped thread must finish before a new one shares the handle fields; a running
            // one is left alone, as the check below returns.
            if (previousThread != null && previousThread != Thread.CurrentThread)
            {
                // The join happens outside the lock because the exiting thread's catch block takes
                // that lock, so joining while holding it could deadlock.
                previousThread.Join();
            }

            lock (theLockObject)
            {
                // Checked again after the join because another caller may have started monitoring
                // or disposed the service in the meantime.
                if (isMonitoring || disposed)
                {
                    return;
                }

                // Each run gets its own token source, so cancelling a new run cannot be confused
                // with an earlier one.
                theCancellationTokenSource = new CancellationTokenSource();
                registryMonitoringThread = new Thread(MonitorRegistryChanges)
                {
                    IsBackground = true,
                    Name = "OfficeThemeRegistryMonitor"
                };

                // The flag is set before Start so that a failure on the new thread, which clears
                // the flag, cannot be overwritten afterwards.
                isMonitoring = true;
                registryMonitoringThread.Start();
            }
        }

        public void StopMonitoring()
        {
            lock (theLockObject)
            {
                if (!isMonitoring)
                {
                    return;
                }

                isMonitoring = false;
                // The loop notices the cancellation after its current wait, which can last up to
                // about one second.
                theCancellationTokenSource?.Cancel();
                // Handles are closed here on the caller's thread; the thread's own finally block
                // closes any it still holds.
                HandleRegistryChanges();
            }
        }

        public void Dispose()
        {
            lock (theLockObject)
            {
                if (disposed)
                {
                    return;
                }

                disposed = true;
                // The lock is re-entrant, so StopMonitoring can take it again here. The thread is
                // not joined.
                StopMonitoring();
                theCancellationTokenSource?.Dispose();
                registryMonitoringThread = null;
            }
        }

        private void MonitorRegistryChanges()
        {
            try
            {
                // The token is captured once, so replacing the source in a later StartMonitoring
                // does not affect this thread.
                var token = theCancellationTokenSource.Token;
                SetupRegistryListeners();

                while (!token.IsCancellationRequested)
                {
                    // The array is rebuilt on every pass because re-arming replaces both event
                    // handles.
                    var events = new[] { eventHandleOffice, eventHandleSystem };
                    var result = WaitForMultipleRegistryEvents(events, false, 1000);

                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    // 0 is the Office event and 1 the system event; 258 is the timeout result and
                    // simply loops again.
                    if (result == 0 || result == 1)
                    {
                        // Registry changed, notify listeners
                        NotifyThemeChanged();

                        // Re-setup for next change
                        HandleRegistryChanges();
                        // A registry change notification fires only once per registration, so the
                        // keys and events are closed and armed again after each change.
                        SetupRegistryListeners();
                    }
                }
            }
            catch (Exception)
            {
                // Monitoring thread terminated silently
                lock (theLockObject)
                {
                    // Only the thread that is current clears the flag, so an older thread's
                    // failure cannot mark a newer monitor as stopped.
                    if (registryMonitoringThread == Thread.CurrentThread)
                    {
                        isMonitoring = false;
                    }
                }
            }
            finally
            {
                // Closes the handles on every exit path, whether by cancellation or by exception.
                HandleRegistryChanges();
            }
        }

        private void SetupRegistryListeners()
        {
            var registryPath = GetOfficeRegistryPath();

            // The access mask 0x11 grants query and notify rights. Notification filter 0x4 reports
            // value changes, and the final true makes the call asynchronous, signaling the
            // auto-reset event created just above.
            if (Elsa.Windows.Win32.RegOpenKeyEx(
                Elsa.Windows.Win32.HKEY_CURRENT_USER,
                registryPath,
                0,
                0x11,
                out keyHandleOffice) == 0)
            {
                eventHandleOffice = Elsa.Windows.Win32.CreateEvent(IntPtr.Zero, false, false, null);
                Elsa.Windows.Win32.RegNotifyChangeKeyValue(
                    keyHandleOffice,
                    false,
                    0x4,
                    eventHandleOffice,
                    true);
            }

            if (Elsa.Windows.Win32.RegOpenKeyEx(
                Elsa.Windows.Win32.HKEY_CURRENT_USER,
                "Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize",
                0,
                0x11,
                out keyHandleSystem) == 0)
            {
                eventHandleSystem = Elsa.Windows.Win32.CreateEvent(IntPtr.Zero, false, false, null);
                Elsa.Windows.Win32.RegNotifyChangeKeyValue(
                    keyHandleSystem,
                    false,
                    0x4,
                    eventHandleSystem,
                    true);
            }
        }

        /// <summary>
        /// Closes both keys and both events. Each field is set to zero even when closing throws, so
        /// the method can be called repeatedly from stop, from re-arming and from the thread's
        /// finally block.
        /// </summary>
        private void HandleRegistryChanges()
        {
            if (keyHandleOffice != IntPtr.Zero)
            {
                try
                {
                    Elsa.Windows.Win32.RegCloseKey(keyHandleOffice);
                }
                catch (Exception)
                {
                    // key closure failed
                }
                finally
                {
                    keyHandleOffice = IntPtr.Zero;
                }
            }

            if (keyHandleSystem != IntPtr.Zero)
            {
                try
                {
                    Elsa.Windows.Win32.RegCloseKey(keyHandleSystem);
                }
                catch (Exception)
                {
                    // key closure failed
                }
                finally
                {
                    keyHandleSystem = IntPtr.Zero;
                }
            }

            if (eventHandleOffice != IntPtr.Zero)
            {
                try
                {
                    Elsa.Windows.Win32.CloseHandle(eventHandleOffice);
                }
                catch (Exception)
                {
                    // hNotifyEvent closure failed
                }
                finally
                {
                    eventHandleOffice = IntPtr.Zero;
                }
            }

            if (eventHandleSystem != IntPtr.Zero)
            {
                try
                {
                    Elsa.Windows.Win32.CloseHandle(eventHandleSystem);
                }
                catch (Exception)
                {
                    // hNotifyEvent closure failed
                }
                finally
                {
                    eventHandleSystem = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Runs on the monitoring thread, so handlers are invoked there and receive values read at
        /// the moment of the change.
        /// </summary>
        private void NotifyThemeChanged()
        {
            var eventArgs = new OfficeThemeChangedEventArgs
            {
                IsOfficeThemeDark = GetCurrentOfficeTheme(),
                IsSystemThemeDark = GetCurrentSystemTheme()
            };

            onOfficeThemeChanged?.Invoke(this, eventArgs);
        }

        private string GetOfficeRegistryPath()
        {
            // Uses Word's version string to build the key path and falls back to 16.0 when no
            // application was given.
            var version = applicationWord?.Version ?? "16.0";
            return "Software\\Microsoft\\Office\\" + version + "\\Common\\Themes";
        }

        /// <summary>
        /// Opens the key read-only and accepts only type 4 (REG_DWORD) in a four-byte buffer.
        /// AppsUseLightTheme maps 0 to true; any other value name maps to true only for 4.
        /// </summary>
        private bool CheckThemeKeyValue(IntPtr keyHandle, string registryPath, string valueName)
        {
            if (Elsa.Windows.Win32.RegOpenKeyEx(keyHandle, registryPath, 0, 1, out var result) != 0)
            {
                return false;
            }

            try
            {
                var data = new byte[4];
                var dataSize = (uint)data.Length;

                if (Elsa.Windows.Win32.RegQueryValueEx(result, valueName, IntPtr.Zero, out var valueType, data, ref dataSize) == 0 && valueType == 4u)
                {
                    var theDwordValue = BitConverter.ToInt32(data, 0);

                    if (valueName == "AppsUseLightTheme")
                    {
                        return theDwordValue == 0;
                    }

                    return theDwordValue == 4;
                }
            }
            finally
            {
                Elsa.Windows.Win32.RegCloseKey(result);
            }

            return false;
        }

        
        private bool CheckThemeKeyValue(string registryPath, string valueName)
        {
            return CheckThemeKeyValue(Elsa.Windows.Win32.HKEY_CURRENT_USER, registryPath, valueName);
        }

        /// <summary>
        /// True only when PreferredTheme is a DWORD equal to 6. Any open or read failure gives
        /// false.
        /// </summary>
        private bool IsOfficePreferredThemeSet()
        {
            var registryPath = GetOfficeRegistryPath();

            if (Elsa.Windows.Win32.RegOpenKeyEx(
                Elsa.Windows.Win32.HKEY_CURRENT_USER,
                registryPath,
                0,
                1,
                out var result) == 0)
            {
                try
                {
                    var data = new byte[4];
                    var dataSize = (uint)data.Length;

                    if (Elsa.Windows.Win32.RegQueryValueEx(result, "PreferredTheme", IntPtr.Zero, out var valueType, data, ref dataSize) == 0 && valueType == 4u)
                    {
                        return BitConverter.ToInt32(data, 0) == 6;
                    }
                }
                finally
                {
                    Elsa.Windows.Win32.RegCloseKey(result);
                }
            }

            return false;
        }

        /// <summary>
        /// Checks each event without waiting, Office first, so a successful check also resets that
        /// auto-reset event. If neither is signaled it sleeps the full interval and returns 258, so
        /// a change is noticed up to one interval late. An array that does not have exactly two
        /// handles only sleeps.
        /// </summary>
        private uint WaitForMultipleRegistryEvents(IntPtr[] hNotifyEvents, bool bWaitAll, uint iMilliSeconds)
        {
            if (hNotifyEvents.Length == 2)
            {
                // Check first event (Office themes)
                if (Elsa.Windows.Win32.WaitForSingleObject(hNotifyEvents[0], 0) == 0u)
                {
                    return 0u;
                }

                // Check second event (system themes)
                if (Elsa.Windows.Win32.WaitForSingleObject(hNotifyEvents[1], 0) == 0u)
                {
                    return 1u;
                }
            }

            Thread.Sleep((int)iMilliSeconds);
            return 258u;
        }
    }
}
