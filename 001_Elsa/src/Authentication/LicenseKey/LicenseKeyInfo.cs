/*
 * Pairs a license key with an optional name and parses the key into claim information when asked.
 */
using JetBrains.Annotations;

namespace Elsa.Authentication.LicenseKey;

[PublicAPI]
public class LicenseKeyInfo
{
    [CanBeNull] private readonly string _licenseKeyName;

    public LicenseKeyInfo(string licenseKey, [CanBeNull] string licenseKeyName)
    {
        LicenseKey = licenseKey;
        _licenseKeyName = licenseKeyName;
    }

    public string LicenseKey { get; }

    [CanBeNull]
    public string LicenseKeyName
    {
        [Pure] get => _licenseKeyName;
    }

    [Pure]
    [CanBeNull]
    public ILicenseKeyClaimInfo GetLicenseKeyClaimInfo()
    {
        // Any exception from Parse becomes null, so callers treat null as a key that could not be
        // read.
        try
        {
            return LicenseKeyClaimInfo.Parse(LicenseKey);
        }
        catch (System.Exception)
        {
            return null;
        }
    }
}
