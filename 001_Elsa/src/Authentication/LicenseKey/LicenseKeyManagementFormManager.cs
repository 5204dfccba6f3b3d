/*
 * Shows one license-key management form, first running activation when the key provider has no key
 * info. The form is created and accessed only inside a callback posted to the add-in dispatcher.
 * The stored instance is reused until it closes. Dispose releases any form still held.
 */
using Elsa.Forms.LicenseKeyManagementForm;
using Elsa.Lib;
using Elsa.Services.Dispatcher;
using JetBrains.Annotations;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Elsa.Authentication.LicenseKey
{
    [PublicAPI]
    public class LicenseKeyManagementFormManager : IDisposable
    {
        private readonly IAddinDispatcherService _addinDispatcherService;
        private readonly ExceptionCatcher _exceptionCatcher;
        private readonly ILicenseKeyAuthenticationService _licenseKeyAuthenticationService;

        /// <summary>
        /// Set inside the dispatcher callback and cleared by the form's FormClosed handler; null
        /// means the next call builds a new form.
        /// </summary>
        [CanBeNull] private LicenseKeyManagementForm _licenseKeyManagementForm;

        public LicenseKeyManagementFormManager(
            ILicenseKeyAuthenticationService licenseKeyAuthenticationService,
            ExceptionCatcher exceptionCatcher,
            IAddinDispatcherService addinDispatcherService
        )
        {
            _licenseKeyAuthenticationService = licenseKeyAuthenticationService;
            _exceptionCatcher = exceptionCatcher;
            _addinDispatcherService = addinDispatcherService;
        }

        public void Dispose()
        {
            _licenseKeyManagementForm?.Dispose();
        }

        public async Task ShowLicenseKeyManagementForm()
        {
            try
            {
                // With no key info, activation runs first; if it returns false, no form is shown.
                if (_licenseKeyAuthenticationService.GetLicenseKeyProvider()
                        .GetLicenseKeyInfo() == null)
                {
                    if (!await _licenseKeyAuthenticationService.Activate())
                    {
                        return;
                    }
                }

                // The form work is posted through the dispatcher and awaited. Any exception from
                // activation or posting ends the call without being rethrown.
                await _addinDispatcherService.Dispatcher.PostAsync(
                    () =>
                    {
                        // The scope's per-monitor DPI awareness context stays in effect only while
                        // the form is created or raised in this callback.
                        using var _ = new Windows.DpiAwarenessContextScope(Windows.Win32.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE);
                        // An open form that is not disposed is brought forward and focused instead
                        // of opening a second one.
                        if ((_licenseKeyManagementForm != null) && !_licenseKeyManagementForm.IsDisposed)
                        {
                            _licenseKeyManagementForm.BringToFront();
                            _licenseKeyManagementForm.Activate();
                            return;
                        }

                        _licenseKeyManagementForm = new LicenseKeyManagementForm(_licenseKeyAuthenticationService, _exceptionCatcher);
                        // Clearing the field on close lets a later call create a fresh form.
                        _licenseKeyManagementForm.FormClosed += (sender, e) =>
                        {
                            _licenseKeyManagementForm = null;
                        };
                        _licenseKeyManagementForm.ShowManagement();
                    }
                );
            }
            catch (Exception)
            {
            }
        }
    }
}
