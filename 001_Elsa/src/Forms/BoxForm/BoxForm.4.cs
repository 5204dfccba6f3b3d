/*
 * Relays Box operations between the task pane's web front end and the Box integration service:
 * listing recent items, searching, downloading an item into the local cache, and uploading a
 * user-picked file after a preflight check. Every operation first reads an access token. The
 * methods that reply to the front end turn a missing token, a null response or a non-Ok status
 * into a "BoxError" message and return early. The download method instead returns its result as a
 * tuple to its caller. All Box calls share the form's cancellation token, and both cache writes
 * resolve their paths through cacheService with the "box" key and GetCacheContext(). The active
 * Word document is read through content controls titled DMS_Box_Return and DMS_Box_Folder.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Forms.BaseForm;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.HelperClasses;
using Elsa.Forms.Services;
using Elsa.Services.BoxIntegrationService;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;

namespace Elsa.Forms.BoxForm
{
    public sealed partial class BoxForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Fetches recently used Box items and posts them as "RecentBoxFilesLoaded", or posts
        /// "BoxError" if there is no token or the request fails.
        /// </summary>
        private async Task LoadRecentBoxFilesAsync()
        {
            this.logger?.LogInformation("[Box] Loading recent Box files");

            var accessToken = this.boxIntegrationService.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                this.logger?.LogWarning("[Box] No Box token available when loading recent files");
                await this.SendToFrontEnd(new
                {
                    action = "BoxError",
                    data = new { message = "No Box token available. Please authenticate in Settings." }
                });
                return;
            }

            // Asks for at most 100 items; the two default arguments leave the service's own
            // defaults in place for the remaining options.
            var response = await this.boxIntegrationService.GetRecentItemsAsync(
                accessToken,
                100,
                default,
                default,
                this.cancellationTokenSource.Token
            );

            // A null response and a non-Ok status are handled the same way; the service's message
            // is shown when present, otherwise a fixed fallback.
            if (response == null || response.Status != BoxResponseStatus.Ok)
            {
                this.logger?.LogWarning("[Box] Failed to load recent Box files.");
                await this.SendToFrontEnd(new
                {
                    action = "BoxError",
                    data = new { message = response?.Message ?? "Failed to load Box files." }
                });
                return;
            }

            // Each item is projected with both id and itemId set to ItemId. ModifiedDate is
            // formatted to the minute on a 24-hour clock with no seconds, and ToList materializes
            // the list before it is serialized.
            await this.SendToFrontEnd(new
            {
                action = "RecentBoxFilesLoaded",
                data = new
                {
                    items = response.Items.Select(i => new
                    {
                        id = i.ItemId,
                        itemId = i.ItemId,
                        name = i.Name,
                        type = i.Type,
                        modifiedDate = i.ModifiedDate.ToString("yyyy-MM-dd HH:mm"),
                        parentName = i.ParentName
                    }).ToList(),
                    totalCount = response.TotalCount
                }
            });
        }

        /// <summary>
        /// Runs a Box search and posts the hits as "BoxSearchResults", in the same item shape as
        /// the recent-files list.
        /// </summary>
        private async Task SearchBoxAsync(string query)
        {
            this.logger?.LogInformation("[Box] Searching Box for '{Query}'", query);

            var accessToken = this.boxIntegrationService.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                this.logger?.LogWarning("[Box] No Box token available for search");
                await this.SendToFrontEnd(new
                {
                    action = "BoxError",
                    data = new { message = "No Box token available. Please authenticate in Settings." }
                });
                return;
            }

            // The token check runs before this one, so an empty query with no token reports the
            // token message. IsNullOrEmpty lets a whitespace-only query such as " " through to the
            // service.
            if (string.IsNullOrEmpty(query))
            {
                this.logger?.LogWarning("[Box] Invalid Box search query: {Query}", query);
                await this.SendToFrontEnd(new
                {
                    action = "BoxError",
                    data = new { message = "Invalid search query." }
                });
                return;
            }

            // Search results are capped at 100 items.
            var response = await this.boxIntegrationService.SearchItemsAsync(
                accessToken,
                query,
                100,
                default,
                this.cancellationTokenSource.Token
            );

            if (response == null || response.Status != BoxResponseStatus.Ok)
            {
                this.logger?.LogWarning("[Box] Search failed for '{Query}': {Message}", query, response?.Message);
                await this.SendToFrontEnd(new
                {
                    action = "BoxError",
                    data = new { message = response?.Message ?? "Search failed." }
                });
                return;
            }

            await this.SendToFrontEnd(new
            {
                action = "BoxSearchResults",
                data = new
                {
                    items = response.Items.Select(i => new
                    {
                        id = i.ItemId,
                        itemId = i.ItemId,
                        name = i.Name,
                        type = i.Type,
                        modifiedDate = i.ModifiedDate.ToString("yyyy-MM-dd HH:mm"),
                        parentName = i.ParentName
                    }).ToList(),
                    totalCount = response.TotalCount
                }
            });
        }

        /// <summary>
        /// Downloads the item into its cache path and returns that path. Success is false when no
        /// access token is available or the download fails, and ErrorMessage is set only then.
        /// </summary>
        private async Task<(bool Success, string FilePath, string ErrorMessage)>
            DownloadBoxFileToCacheAsync(string itemId)
        {
            this.logger?.LogInformation("[Box] Downloading to local cache: {ItemId}", itemId);

            var accessToken = this.boxIntegrationService.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                this.logger?.LogWarning("[Box] No Box token available for download");
                return (false, null, "No Box token available. Please authenticate in Settings.");
            }

            // The cache path is resolved before anything is downloaded, so it is looked up even
            // when the download later fails; in that case nothing is written to it.
            var localFilePath = await this.cacheService.GetCachedFilePathAsync("box", itemId, this.GetCacheContext());

            // The content and the file metadata come from two sequential calls, and both must
            // return non-null for the download to count as successful.
            var content = await this.boxIntegrationService.DownloadFileAsync(accessToken, itemId, this.cancellationTokenSource.Token);
            var fileInfo = await this.boxIntegrationService.GetFileInfoAsync(accessToken, itemId, this.cancellationTokenSource.Token);
            if (content == null || fileInfo == null)
            {
                this.logger?.LogWarning("[Box] Download to local cache failed: {ItemId}", itemId);
                return (false, null, "Failed to download the file from Box.");
            }

            // WriteAllBytes replaces any file already at the cached path.
            System.IO.File.WriteAllBytes(localFilePath, content);

            // The name comes from Box. It is stored as "itemId|fileName", e.g. "123|report.docx".
            var fileName = fileInfo.Name;

            // The reference is written only if the document has a content control titled
            // DMS_Box_Return (matched case-insensitively). Without one, the download still returns
            // success and nothing is written to the document.
            await this.RunOnActiveDocumentAsync(async document =>
            {
                var contentControl = document.ContentControls.Cast<Microsoft.Office.Interop.Word.ContentControl>()
                    .FirstOrDefault(c => string.Equals(c.Title, "DMS_Box_Return", StringComparison.OrdinalIgnoreCase));

                if (contentControl != null)
                {
                    // The whole current range of the first matching control is replaced, so any
                    // earlier reference held there is overwritten.
                    await this.Helpers.BoxDocumentReferences.ReplaceRangeTextAsync(
                        contentControl.Range.Start,
                        contentControl.Range.End,
                        itemId + "|" + fileName
                    );
                    this.logger?.LogInformation("[Box] Saved Box reference to DMS_Box_Return content control");
                }
            });

            return (true, localFilePath, null);
        }

        /// <summary>
        /// Lets the user pick a file, checks the target Box folder with a preflight call, then
        /// uploads it. On success it stores the new Box reference in the document, copies the bytes
        /// into the cache and posts "BoxUploadCompleted".
        /// </summary>
        private async Task UploadFileToBoxAsync()
        {
            this.logger?.LogInformation("[Box] Opening file picker — MANUAL SELECTION ONLY", this.context?.Document);

            var selectedFilePath = FileBrowserHelper.OpenFilePickerForWord(null, "Select File to Upload");

            // A null or empty path from the picker is treated as a cancellation, and nothing is
            // sent to the front end.
            if (string.IsNullOrEmpty(selectedFilePath))
            {
                this.logger?.LogInformation("[Box] User cancelled file selection");
                return;
            }

            var fileInfo = new System.IO.FileInfo(selectedFilePath);
            // The file is read fully into memory once; the same bytes feed the hash, the upload
            // and the cache copy.
            var fileBytes = System.IO.File.ReadAllBytes(selectedFilePath);
            var fileName = fileInfo.Name;

            this.logger?.LogInformation("[Box] User selected file: {FileName} ({Size} bytes)", fileName, fileInfo.Length);

            // "BoxUploadStarted" is posted before the token check, so the front end can receive a
            // start message followed by a "BoxError".
            await this.SendToFrontEnd(new
            {
                action = "BoxUploadStarted",
                data = new
                {
                    fileName = fileName,
                    filePath = selectedFilePath,
                    fileSize = fileInfo.Length
                }
            });

            var accessToken = this.boxIntegrationService.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                this.logger?.LogWarning("[Box] No Box token available for upload");
                await this.SendToFrontEnd(new
                {
                    action = "BoxError",
                    data = new { message = "No Box token available. Please authenticate in Settings." }
                });
                return;
            }

            // The rest of the upload runs inside RunOnActiveDocumentAsync because the target
            // folder is read from the active document.
            await this.RunOnActiveDocumentAsync(async document =>
            {
                var contentControl = document.ContentControls.Cast<Microsoft.Office.Interop.Word.ContentControl>()
                    .FirstOrDefault(c => string.Equals(c.Title, "DMS_Box_Folder", StringComparison.OrdinalIgnoreCase));

                // The folder ID "0" is used when there is no DMS_Box_Folder control or its text is
                // empty or whitespace only.
                var folderId = "0";

                if (contentControl != null && !string.IsNullOrEmpty(contentControl.Range.Text?.Trim()))
                {
                    // Surrounding whitespace is trimmed, so control text of "  12345 " yields
                    // folder ID "12345".
                    folderId = contentControl.Range.Text.Trim();
                    this.logger?.LogInformation("[Box] Using folder from content control: {FolderId}", folderId);
                }

                // The SHA-256 of the file content is sent with the preflight request together with
                // the folder and file name.
                var contentHash = ComputeSha256Hash(fileBytes);

                var preflightResult = await this.boxIntegrationService.PreflightCheckAsync(
                    accessToken,
                    folderId,
                    fileName,
                    contentHash,
                    default,
                    this.cancellationTokenSource.Token
                );

                if (preflightResult == null)
                {
                    this.logger?.LogWarning("[Box] Preflight check returned null for folder {FolderId}", folderId);
                    await this.SendToFrontEnd(new
                    {
                        action = "BoxError",
                        data = new { message = "Preflight check returned no result from Box." }
                    });
                    return;
                }

                // A Forbidden status is not rejected here. It falls through to the CanUpload
                // check, so a Forbidden result that carries conflict details still reaches the
                // conflict dialog. Any other non-Ok status stops the upload.
                if (preflightResult.Status != BoxResponseStatus.Ok && preflightResult.Status != BoxResponseStatus.Forbidden)
                {
                    this.logger?.LogWarning("[Box] Preflight check failed for folder {FolderId}: {Message}", folderId, preflightResult.Message);
                    await this.SendToFrontEnd(new
                    {
                        action = "BoxError",
                        data = new { message = preflightResult.Message ?? "Cannot access Box folder. Check folder ID and permissions." }
                    });
                    return;
                }

                // When upload is not allowed, a reported conflict sends "BoxConflictDetected" with
                // the existing item and a suggested name, and nothing is uploaded. Without a
                // conflict, the preflight message is shown as an error.
                if (!preflightResult.CanUpload)
                {
                    if (preflightResult.Conflict != null)
                    {
                        this.logger?.LogInformation("[Box] Preflight conflict detected for '{FileName}' in folder '{FolderName}' (ID: {FolderId}). Existing item: '{ConflictName}' (ID: {ConflictItemId}). Showing conflict dialog",
                            fileName, preflightResult.FolderName ?? folderId, preflightResult.FolderId, preflightResult.Conflict.Name, preflightResult.Conflict.ItemId);

                        await this.SendToFrontEnd(new
                        {
                            action = "BoxConflictDetected",
                            data = new
                            {
                                fileName = fileName,
                                filePath = selectedFilePath,
                                folderId = folderId ?? preflightResult.FolderId,
                                folderName = preflightResult.FolderName,
                                conflict = new
                                {
                                    itemId = preflightResult.Conflict.ItemId,
                                    name = preflightResult.Conflict.Name,
                                    suggestedName = preflightResult.Conflict.SuggestedName
                                }
                            }
                        });
                        return;
                    }
                    else
                    {
                        this.logger?.LogWarning("[Box] Preflight denied upload to folder {FolderId}: {Message}", folderId, preflightResult.Message);
                        await this.SendToFrontEnd(new
                        {
                            action = "BoxError",
                            data = new { message = preflightResult.Message ?? "Upload not allowed to this folder." }
                        });
                        return;
                    }
                }

                this.logger?.LogInformation("[Box] Preflight passed for folder '{FolderName}' (ID: {FolderId}), proceeding with upload", preflightResult.FolderName ?? folderId, preflightResult.FolderId ?? folderId);

                // The upload targets the folder ID read from the document (or "0"), not the
                // FolderId returned by preflight, which is used only in logs and the conflict
                // message.
                var uploadResult = await this.boxIntegrationService.UploadFileAsync(
                    accessToken,
                    fileBytes,
                    fileName,
                    folderId,
                    default,
                    this.cancellationTokenSource.Token
                );

                if (uploadResult == null || uploadResult.Status != BoxResponseStatus.Ok)
                {
                    this.logger?.LogWarning("[Box] Upload failed for folder {FolderId}: {Message}", folderId, uploadResult?.Message);
                    await this.SendToFrontEnd(new
                    {
                        action = "BoxError",
                        data = new { message = uploadResult?.Message ?? "Box upload failed." }
                    });
                    return;
                }

                // The reference saved in the document uses the item ID and name returned by Box,
                // which can differ from the local file name.
                await this.Helpers.BoxDocumentReferences.SaveBoxReferenceAsync(uploadResult.ItemId, uploadResult.Name);

                // The cache entry is keyed by the newly returned item ID, using the same "box" key
                // and cache context as DownloadBoxFileToCacheAsync, so the uploaded bytes sit
                // where a later download of that item would be cached.
                var cacheFilePath = await this.cacheService.GetCachedFilePathAsync("box", uploadResult.ItemId, this.GetCacheContext());
                System.IO.File.WriteAllBytes(cacheFilePath, fileBytes);
                this.logger?.LogInformation("[Box] Wrote uploaded file to cache: {CachePath}", cacheFilePath);

                await this.SendToFrontEnd(new
                {
                    action = "BoxUploadCompleted",
                    data = new
                    {
                        fileId = uploadResult.ItemId,
                        fileName = uploadResult.Name,
                        webUrl = uploadResult.WebUrl
                    }
                });

                this.logger?.LogInformation("[Box] Upload completed: {FileId}", uploadResult.ItemId);
            });
        }

        /// <summary>
        /// Returns the SHA-256 digest as lowercase hex, two characters per byte, giving 64
        /// characters. For example, the bytes 0x0A and 0xFF would be written as "0aff".
        /// </summary>
        private static string ComputeSha256Hash(byte[] data)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                var hash = sha256.ComputeHash(data);
                var sb = new System.Text.StringBuilder();
                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
