/*
 * Defines the Box operations for callers: uploading a local file, creating a transfer folder under
 * a parent folder and deleting a file by id, each asynchronous and cancellable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.BoxIntegrationService
{
    public interface IBoxIntegrationService
    {
        Task<BoxOperationResult> UploadFileAsync(string localFilePath, string? document, string associateId, CancellationToken cancellationToken = default);

        Task<BoxFolderInfo?> CreateTransferFolderAsync(string partyId, string? partyName, string? parentFolderId, CancellationToken cancellationToken = default);

        Task<BoxOperationResult> DeleteFileAsync(string fileId, CancellationToken cancellationToken = default);
    }
}
