using Elsa.Authentication.Storage;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Elsa.Authentication.LicenseKey
{
    /// <summary>
    /// Provides functionality to manage and retrieve license key information.
    /// </summary>
    public class LicenseKeyProvider : ILicenseKeyProvider
    {
        private readonly ElsaLicenseKeyDpapiFileStorage _licenseKeyInfoStorage;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyProvider"/> class.
        /// </summary>
        /// <param name="storage">The storage to use for retrieving and storing the license key.</param>
        public LicenseKeyProvider(ITokenStorage storage)
        {
            // Reads and clears only the per-user file license_key_info.json created here.
            _licenseKeyInfoStorage = ElsaLicenseKeyDpapiFileStorage.CreateForCurrentUser("license_key_info.json");
        }

        /// <summary>
        /// Retrieves the license key information from the storage and parses it.
        /// </summary>
        /// <returns>The license key information, or <c>null</c> if not found.</returns>
        public LicenseKeyInfo? GetLicenseKeyInfo()
        {
            try
            {
                var value = _licenseKeyInfoStorage.LoadToken();

                if (value == null)
                {
                    return null;
                }

                // A stored literal "null" also yields null here, the same as an empty store.
                var info = JsonConvert.DeserializeObject<LicenseKeyInfo>(value);
                return info;
            }
            catch (Exception)
            {
                // Any load or parse failure deletes the stored value, so a corrupt file is
                // discarded once and later calls return null instead of failing again.
                _licenseKeyInfoStorage.ClearToken();
                return null;
            }
        }
    }
}
