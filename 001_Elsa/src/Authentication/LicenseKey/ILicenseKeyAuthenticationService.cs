using Elsa.Models;
using R3;
using System;
using System.Threading.Tasks;

namespace Elsa.Authentication.LicenseKey;

public interface ILicenseKeyAuthenticationService
{
    /// <summary>
    /// なにか理由で認証が切れた際の通知用Subject
    /// </summary>
    Observable<Unit> NotAuthenticatedSubject { get; }
    /// <summary>
    /// ライセンスの状態を通知するBehaviorSubject
    /// </summary>
    BehaviorSubject<LicenseStatus> LicenseStatusSubject { get; }
    /// <summary>
    /// ライセンスキー認証が有効かどうか
    /// </summary>
    bool IsLicenceKeyAuthenticationEnabled { get; }
    TimeProvider GetTimeProvider();
    ILicenseKeyProvider GetLicenseKeyProvider();
    Feature[] GetEnabledFeatures();
    void ClearLicenseKey();
    /// <summary>
    /// Returns only a success flag, not the LicenseKeyInfo that IActivationService produces.
    /// </summary>
    Task<bool> Activate();
}

/// <summary>
/// Members run from no licence to valid. Reordering them changes their numeric values.
/// </summary>
public enum LicenseStatus
{
    /// <summary>
    /// ライセンスが存在しない
    /// </summary>
    NotAvailable,
    /// <summary>
    /// ライセンスが期限切れ
    /// </summary>
    Expired,
    /// <summary>
    /// ライセンスが期限切れ間近
    /// </summary>
    NearExpired,
    /// <summary>
    /// ライセンスが有効
    /// </summary>
    Valid
}
