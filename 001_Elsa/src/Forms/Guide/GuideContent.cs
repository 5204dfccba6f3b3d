namespace Elsa.Forms.Guide;

/// <summary>
/// Addresses the guide windows open.
/// </summary>
internal static class GuideContent
{
    /// <summary>
    /// The Online page where the user invites a team; the team-invitation guide opens it.
    /// </summary>
    public const string ContactOnlineManagerOnlineLaunchUrl = "http://127.0.0.1:50051/online";
}
