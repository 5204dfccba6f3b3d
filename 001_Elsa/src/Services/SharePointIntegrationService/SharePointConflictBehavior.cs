/*
 * Conflict option taken by UploadFileAsync and CreateFolderAsync; values 0 to 2.
 */
namespace Elsa.Services.SharePointIntegrationService;

public enum SharePointConflictBehavior
{
    Fail = 0,
    Replace = 1,
    Rename = 2
}
