namespace Elsa.Services.TeamAssistantGuideService;

/// <summary>
/// Texts of the team-assistant guide service.
/// </summary>
internal static class Logic
{
    /// <summary>
    /// Log texts.
    /// </summary>
    internal static class LogMessages
    {
        public const string TeamGuideOpenOnlineUrlFailed = "The Online team-invitation page could not be opened";
    }
}
