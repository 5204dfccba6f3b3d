using System.Configuration;

namespace Elsa.Forms.Guide;

/// <summary>
/// Addresses the guide windows open.
/// </summary>
internal static class GuideContent
{
    /// <summary>
    /// The Online page where the user invites a team; the team-invitation guide opens it. Its
    /// address is the appSettings value of the same name (app.config).
    /// </summary>
    public static string? ContactOnlineManagerOnlineLaunchUrl => ConfigurationManager.AppSettings[nameof(ContactOnlineManagerOnlineLaunchUrl)];
}
