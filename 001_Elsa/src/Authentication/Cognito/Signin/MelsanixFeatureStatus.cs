using Elsa.Models;

namespace Elsa.Authentication.Cognito.Signin;

/// <summary>
/// Melsanixの組織に登録された機能ステータス。
/// </summary>
public enum MelsanixFeatureStatus
{
    /// <summary>
    /// トライアル認証中
    /// </summary>
    Trial,

    /// <summary>
    /// 認証中
    /// </summary>
    Active,

    /// <summary>
    /// 解約中
    /// </summary>
    Canceled,

    /// <summary>
    /// トライアル終了
    /// </summary>
    TrialEnded,
}
