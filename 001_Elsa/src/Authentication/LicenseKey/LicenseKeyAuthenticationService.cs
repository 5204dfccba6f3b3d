using System;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Models;
using R3;

namespace Elsa.Authentication.LicenseKey;

/// <summary>
/// The licence-key check as the add-in's services see it: activation through the
/// <see cref="LicenseKeyManager"/>, the stored key through the provider, the status through the
/// <see cref="LicenseStatusMonitor"/>. A licence that stops being usable (it expires, or the key
/// is cleared) is reported on <see cref="NotAuthenticatedSubject"/>.
/// </summary>
public sealed class LicenseKeyAuthenticationService : ILicenseKeyAuthenticationService, IDisposable
{
    private readonly LicenseKeyManager _licenseKeyManager;
    private readonly ILicenseKeyProvider _licenseKeyProvider;
    private readonly Subject<Unit> _notAuthenticatedSubject = new();
    private readonly IDisposable _statusSubscription;
    private LicenseStatus? _lastStatus;

    internal LicenseKeyAuthenticationService(
        LicenseKeyManager licenseKeyManager,
        ILicenseKeyProvider licenseKeyProvider,
        LicenseStatusMonitor licenseStatusMonitor,
        bool isLicenceKeyAuthenticationEnabled)
    {
        _licenseKeyManager = licenseKeyManager;
        _licenseKeyProvider = licenseKeyProvider;
        LicenseStatusSubject = licenseStatusMonitor.LicenseStatusSubject;
        IsLicenceKeyAuthenticationEnabled = isLicenceKeyAuthenticationEnabled;
        _statusSubscription = LicenseStatusSubject.Subscribe(OnLicenseStatus);
    }

    public Observable<Unit> NotAuthenticatedSubject => _notAuthenticatedSubject;

    public BehaviorSubject<LicenseStatus> LicenseStatusSubject { get; }

    public bool IsLicenceKeyAuthenticationEnabled { get; }

    public TimeProvider GetTimeProvider() => TimeProvider.System;

    public ILicenseKeyProvider GetLicenseKeyProvider() => _licenseKeyProvider;

    /// <summary>
    /// The features the stored key grants while it is valid; none without a key whose claims pass
    /// the check.
    /// </summary>
    public Feature[] GetEnabledFeatures()
    {
        var claims = _licenseKeyProvider.GetLicenseKeyInfo()?.GetLicenseKeyClaimInfo();
        if (claims == null || !claims.IsValid(GetTimeProvider()))
            return Array.Empty<Feature>();
        return claims.Features ?? Array.Empty<Feature>();
    }

    public void ClearLicenseKey() => _licenseKeyManager.ClearLicenseKey();

    /// <summary>
    /// A valid stored key passes at once; otherwise the licence-key form asks for one.
    /// </summary>
    public Task<bool> Activate() => _licenseKeyManager.Activate(CancellationToken.None);

    public void Dispose()
    {
        _statusSubscription.Dispose();
        _notAuthenticatedSubject.Dispose();
    }

    /// <summary>
    /// Only a change from a usable status (Valid, NearExpired) to an unusable one is reported.
    /// </summary>
    private void OnLicenseStatus(LicenseStatus status)
    {
        var wasUsable = _lastStatus is LicenseStatus.Valid or LicenseStatus.NearExpired;
        _lastStatus = status;
        if (wasUsable && status is LicenseStatus.Expired or LicenseStatus.NotAvailable)
            _notAuthenticatedSubject.OnNext(Unit.Default);
    }
}
