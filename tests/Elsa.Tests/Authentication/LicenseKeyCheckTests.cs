using System;
using System.Text;
using Elsa.Authentication;
using Elsa.Authentication.LicenseKey;
using Elsa.Authentication.Storage;
using Newtonsoft.Json;
using R3;
using Xunit;

namespace Elsa.Tests.Authentication;

/// <summary>
/// The licence-key check as the add-in runs it: the checker program beside Elsa.dll (here the
/// stand-in, which refuses every key) and the key stored in license_key_info.json.
/// </summary>
[Collection("User data folders")]
public class LicenseKeyCheckTests
{
    private static string Base64Url(string text) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    [Fact]
    public void WellFormedKey_IsRefusedByTheChecker()
    {
        var token = Base64Url("{\"alg\":\"EdDSA\",\"kid\":\"k1\"}") + "." + Base64Url("{\"exp\":4102444800}") + ".c2lnbmF0dXJl";
        var keySet = new PublicKeySet(new[] { new PublicKey("OKP", "k1", "Ed25519", "eA") }, "1", 0).ToString();

        var refusal = Assert.ThrowsAny<Exception>(() => LicenseKeyCliChecker.VerifyLicenseKey(token, keySet));

        Assert.Equal("License key verification failed: signature_not_verified", refusal.Message);
    }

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
