/*
 * Check-in kind for CheckinFileAsync: Published is 0, Minor is 1.
 */
namespace Elsa.Services.SharePointIntegrationService;

public enum SharePointCheckInAs
{
    Published = 0,
    Minor = 1
}
