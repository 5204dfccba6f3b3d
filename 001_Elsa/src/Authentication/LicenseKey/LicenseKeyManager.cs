using Elsa.Authentication.Storage;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using R3;
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static Elsa.Authentication.LicenseKey.LicenseKeyProvider;

namespace Elsa.Authentication.LicenseKey
{
    /// <summary>
    /// Decides whether a usable license exists. It reuses the stored one while it has not expired,
    /// and otherwise asks the activation service for a new one and stores it. LicenseKeyStoredEvent
    /// subscribers get true on store and false on clear.
    /// </summary>
    internal class LicenseKeyManager
    {
        private readonly IActivationService _activationService;
        private readonly ILicenseKeyProvider _licenseKeyProvider;
        private readonly Subject<bool> _licenseKeyStoredEvent;
        private readonly ILogger? _logger;
        private readonly ITokenStorage _storage;

        public Observable<bool> LicenseKeyStoredEvent => _licenseKeyStoredEvent;

        public LicenseKeyManager(ITokenStorage storage, ILicenseKeyProvider licenseKeyProvider, IActivationService activationService)
        {
            _storage = storage;
            _licenseKeyProvider = licenseKeyProvider;
            _activationService = activationService;
            _licenseKeyStoredEvent = new Subject<bool>();
            _logger = ElsaLogger.Instance.CreateLogger<LicenseKeyManager>();
        }

        /// <summary>
        /// Activates the license key by trying to obtain a valid license key information
        /// and storing it. Used during the activation process.
        /// </summary>
        /// <param name="cancellationToken">A token to cancel the operation.</param>
        /// <returns>True if the license key is valid, otherwise false.</returns>
        public async Task<bool> Activate(CancellationToken cancellationToken)
        {
            var localLicense = _licenseKeyProvider.GetLicenseKeyInfo();

            if (localLicense != null)
            {
                if (IsLicenseKeyValid(localLicense))
                {
                    return true;
                }
                else
                {
                    // An expired stored license is cleared before prompting, so a cancelled dialog
                    // leaves no stale key behind.
                    ClearLicenseKey();
                }
            }

            // With ActivationService, null means the user cancelled, the dialog failed, or a
            // dialog was already open. In each case activation returns false.
            var licenseKeyInfo = await _activationService.ActivationAsync(cancellationToken);

            if (licenseKeyInfo != null && IsLicenseKeyValid(licenseKeyInfo))
            {
                StoreLicenseKeyInfo(licenseKeyInfo);
                return true;
            }

            _logger?.LogInformation("Starting license key activation process.");
            return false;
        }

        /// <summary>
        /// Checks if the provided license key info is valid.
        /// </summary>
        /// <param name="licenseKeyInfo">The license key info to validate.</param>
        /// <returns>True if valid, otherwise false.</returns>
        public bool IsLicenseKeyValid(LicenseKeyInfo licenseKeyInfo)
        {
            var licenseKeyClaimInfo = licenseKeyInfo.GetLicenseKeyClaimInfo();

            if (licenseKeyClaimInfo != null)
            {
                // Only expiry is compared with the current system time. A claim whose Expiration
                // is at or before now is invalid.
                if (licenseKeyClaimInfo.IsValid(TimeProvider.System))
                {
                    _logger?.LogInformation("License key is valid.");
                    return true;
                }
                else
                {
                    _logger?.LogInformation("License key is invalid.");
                }
            }
            else
            {
                _logger?.LogInformation("License key info is invalid.");
            }

            return false;
        }

        /// <summary>
        /// Clears the current license key and raises the event.
        /// </summary>
        public void ClearLicenseKey()
        {
            // Subject delivers synchronously, so handlers run before the token is removed and
            // still see the old stored value.
            _licenseKeyStoredEvent.OnNext(false);
            _storage.ClearToken();
        }

        /// <summary>
        /// Stores the provided license key info in storage.
        /// </summary>
        /// <param name="licenseKeyInfo">The license key info to store.</param>
        private void StoreLicenseKeyInfo(LicenseKeyInfo licenseKeyInfo)
        {
            var licenseKeyInfoJson = JsonConvert.SerializeObject(licenseKeyInfo);
            _storage.StoreToken(licenseKeyInfoJson);
            // The true event is raised only after StoreToken returns. If the write throws,
            // subscribers are not notified.
            _licenseKeyStoredEvent.OnNext(true);
        }

        /// <summary>
        /// Retrieves the license key info from storage.
        /// </summary>
        /// <returns>The license key info, or null if not found.</returns>
        public LicenseKeyInfo? GetStoredLicenseKeyInfo()
        {
            try
            {
                var storedValue = _storage.LoadToken();
                if (storedValue == null)
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<LicenseKeyInfo>(storedValue);
            }
            catch
            {
                // A value that fails to deserialize is removed, so the next call starts from an
                // empty store.
                _storage.ClearToken();
                return null;
            }
        }
    }
}
