/*
 * Holds a read-only license type and online flag; the license type is serialized by
 * Newtonsoft.Json under the name license_type.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Elsa.Authentication.LicenseKey;

[PublicAPI]
public class LicenseKeyConfig : ILicenseKeyConfig
{
    public LicenseKeyConfig(bool online, string licenseType)
    {
        Online = online;
        LicenseType = licenseType;
    }

    [JsonProperty("license_type")]
    public string LicenseType { get; }

    public bool Online { get; }
}
