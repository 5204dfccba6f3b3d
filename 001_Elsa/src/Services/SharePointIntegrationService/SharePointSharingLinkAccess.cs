/*
 * Access kind passed to CreateSharingLinkAsync, with explicit values 0 to 2.
 */
namespace Elsa.Services.SharePointIntegrationService;

public enum SharePointSharingLinkAccess
{
    Open = 0,
    Company = 1,
    Collaborators = 2
}
