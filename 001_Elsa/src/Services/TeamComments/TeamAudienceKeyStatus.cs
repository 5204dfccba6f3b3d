/*
 * Audience key state: Active is implicitly 0, Retired is 1.
 */
namespace Elsa.Services.TeamComments;

public enum TeamAudienceKeyStatus
    {
        Active,
        Retired
    }
