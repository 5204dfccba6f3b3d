using Elsa.Authentication;
using Elsa.Authentication.LicenseKey;
using Elsa.Authentication.Storage;
using Newtonsoft.Json;
using R3;
using Xunit;

namespace Elsa.Tests.Authentication;

/// <summary>
/// The licence key stored in license_key_info.json, as the add-in reads it back for its checks.
/// </summary>
[Collection("User data folders")]
public class LicenseKeyCheckTests
{
    [Fact]
    public void StoredKey_IsReadBack_ButGivesNoLicenceStatus()
    {
        ElsaLicenseKeyDpapiFileStorage.CreateForCurrentUser("license_key_info.json")
            .StoreToken(JsonConvert.SerializeObject(new LicenseKeyInfo("a.b.c", "Office key")));
        var provider = new LicenseKeyProvider(ElsaLicenseKeyDpapiFileStorage.CreateForCurrentUser("license_key_info.json"));

        var stored = provider.GetLicenseKeyInfo();
        // Disposing the event ends the monitor's subscription, which the test run waits for.
        using var keyStoredEvent = new Subject<bool>();
        var monitor = new LicenseStatusMonitor(provider, keyStoredEvent);

        Assert.Equal("a.b.c", stored?.LicenseKey);
        Assert.Equal("Office key", stored?.LicenseKeyName);
        // Its claims come only from a passed check, so no Valid, NearExpired or Expired.
        Assert.Null(stored?.GetLicenseKeyClaimInfo());
        Assert.Equal(LicenseStatus.NotAvailable, monitor.LicenseStatusSubject.Value);
    }
}
