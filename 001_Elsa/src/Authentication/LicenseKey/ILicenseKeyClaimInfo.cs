using Elsa.Models;
using System;

namespace Elsa.Authentication.LicenseKey;

/// <summary>
/// Nbf and Exp hold Unix seconds in an int, so they range up to int.MaxValue (2147483647).
/// NotBefore and Expiration are the DateTime forms.
/// </summary>
public interface ILicenseKeyClaimInfo
{
    string Iss { get; }
    string Aud { get; }
    string Sub { get; }
    string OrgId { get; }
    string Email { get; }
    Feature[] Features { get; }
    LicenseKeyConfig Config { get; }
    /// <summary>
    /// 対応するLawgueのバージョンの上限
    /// </summary>
    string MaxVersion { get; }
    /// <summary>
    /// Unixタイム(NotBefore時刻を秒で表す)
    /// </summary>
    int Nbf { get; }
    /// <summary>
    /// ライセンスキー発行時刻
    /// </summary>
    DateTime NotBefore { get; }
    /// <summary>
    /// Unixタイム(Expiration時刻を秒で表す)
    /// </summary>
    int Exp { get; }
    /// <summary>
    /// ライセンス有効期限
    /// </summary>
    DateTime Expiration { get; }
    /// <summary>
    /// Jti(JWT ID)
    /// </summary>
    string Jti { get; }

    bool IsValid(TimeProvider timeProvider);
}

public interface ILicenseKeyConfig
{
    bool Online { get; }
}
