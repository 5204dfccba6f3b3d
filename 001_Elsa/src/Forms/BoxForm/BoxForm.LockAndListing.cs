/*
 * Handles requests from outside the form and loads Box data for the web view. Each public entry
 * point is async void and passes its work to _uiDispatcher.RunAsync with the same two flags, so
 * the handler runs through the dispatcher rather than directly on the caller.
 * LockFileForClipboardAsync tries to lock a file, and if that fails it reads the file info to tell
 * a lock held by someone else from an unexplained failure. LoadBoxItemsAsync lists either the root
 * or the selected folder and posts an itemsListResponse message. RefreshItemsIfCurrentFolderAsync
 * reloads that listing only when the given folder is the one currently shown.
 */
using Elsa.Forms.BaseWebViewForm;
using Elsa.Services.BoxIntegrationService;
using Elsa.Settings;
using Elsa.Core.Resources;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using Task = System.Threading.Tasks.Task;

namespace Elsa.Forms.BoxForm;

public sealed partial class BoxForm : TaskPaneWebViewForm
{
    /// <summary>
    /// Separates a lock held by another user from a failure whose cause the code cannot tell.
    /// </summary>
    private enum FileLockResult
    {
        Success,
        AlreadyLocked,
        StatusUnknown
    }

    public async void Refresh()
    {
        await _uiDispatcher.RunAsync(nameof(Refresh), LoadBoxItemsAsync, true, false);
    }

    public async void SetParameters(string clientId, string clientSecret)
    {
        await _uiDispatcher.RunAsync(nameof(SetParameters), async () =>
        {
            await SetBoxApiCredentials(clientId, clientSecret);
        }, true, false);
    }

    public async void SetFolderId(string folderId)
    {
        await _uiDispatcher.RunAsync(nameof(SetFolderId), async () =>
        {
            await NavigateToFolderAsync(folderId);
        }, true, false);
    }

    public async void SetSearchQuery(string query)
    {
        await _uiDispatcher.RunAsync(nameof(SetSearchQuery), async () =>
        {
            await SearchItemsAsync(query);
        }, true, false);
    }

    public async void SetDocumentSaved(string fileId, string access, string unsharedAtRaw)
    {
        await _uiDispatcher.RunAsync(nameof(SetDocumentSaved), async () =>
        {
            await OnSetSharedLinkAsync(fileId, access, unsharedAtRaw);
        }, true, false);
    }

    private async System.Threading.Tasks.Task<FileLockResult> LockFileForClipboardAsync(string accessToken, string fileId, string userName)
    {
        // The lock expires BoxFileLockDuration after the current UTC time, and downloads stay
        // allowed.
        var lockedFile = await _boxIntegrationService.LockFileAsync(
            accessToken,
            fileId,
            DateTimeOffset.UtcNow.Add(BoxFileLockDuration),
            isDownloadPrevented: false,
            _httpRequestTimeoutCancellationTokenSource.Token);

        if (lockedFile != null)
        {
            Logger?.LogInformation(Resources.successfully_locked_box_file, fileId, userName);
            return FileLockResult.Success;
        }

        // A null lock result does not say why the lock failed, so the file info is read to see
        // whether a lock already exists.
        var file = await _boxIntegrationService.GetFileInfoAsync(accessToken, fileId, _httpRequestTimeoutCancellationTokenSource.Token);
        if (file?.Lock != null)
        {
            Logger?.LogInformation(Resources.box_file_already_locked, fileId, file.Lock.CreatedByName);
            // Falls back to the unknown-user text when the existing lock has no creator name.
            _lockerUserName = file.Lock.CreatedByName ?? Resources.unknown_user;
            return FileLockResult.AlreadyLocked;
        }

        Logger?.LogWarning(Resources.failed_to_lock_box_file, fileId);
        return FileLockResult.StatusUnknown;
    }

    private async Task LoadBoxItemsAsync()
    {
        var token = _boxTokenStore.GetAccessToken();

        // With no access token, nothing is fetched or posted.
        if (string.IsNullOrEmpty(token))
        {
            return;
        }

        // An empty id and "0" both select the root listing, for example when no folder has been
        // chosen yet.
        var items = string.IsNullOrEmpty(_selectedFolderId) || _selectedFolderId == "0"
            ? await _boxIntegrationService.GetRootItemsAsync(token, _httpRequestTimeoutCancellationTokenSource.Token)
            : await _boxIntegrationService.GetFolderItemsAsync(token, _selectedFolderId, _httpRequestTimeoutCancellationTokenSource.Token);

        // A null listing is logged and nothing is posted, so the web view keeps whatever it showed
        // before.
        if (items == null)
        {
            Logger?.LogWarning(Resources.box_shared_folder_not_found_or_access_denied, _selectedFolderId);
            return;
        }

        // Only the id, name and type are sent, under the lower-case keys that the message carries.
        var itemsData = items.Select(item => new
        {
            id = item.Id,
            name = item.Name,
            type = item.Type
        }).ToList();

        await PostMessageToWebViewAsync(new
        {
            type = "itemsListResponse",
            items = itemsData
        });
    }

    private async Task RefreshItemsIfCurrentFolderAsync(string folderId)
    {
        // Both ids are normalized so that empty and "0" count as the same root. For example, an
        // empty _selectedFolderId and a folderId of "0" both become "0", so the listing reloads.
        var currentFolderId = string.IsNullOrEmpty(_selectedFolderId) ? "0" : _selectedFolderId;
        var targetFolderId = string.IsNullOrEmpty(folderId) ? "0" : folderId;

        if (string.Equals(currentFolderId, targetFolderId, StringComparison.Ordinal))
        {
            await LoadBoxItemsAsync();
        }
    }
}
