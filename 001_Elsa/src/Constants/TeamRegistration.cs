/*
 * Holds the address of the form used to get a trial version ID.
 */
namespace Elsa.Constants;

/// <summary>
/// 体験版の ID（Guid）取得に使用するフォームに関する定数。
/// </summary>
public static class TeamRegistration
{
    public const string Url = "https://forms.cloud.microsoft/pages/responsepage.aspx?id=FORM_ID_PLACEHOLDER&route=shorturl";
}
