/*
 * Supplies the current license key info, which may be null.
 */
namespace Elsa.Authentication.LicenseKey;

public interface ILicenseKeyProvider
{
    LicenseKeyInfo? GetLicenseKeyInfo();
}
