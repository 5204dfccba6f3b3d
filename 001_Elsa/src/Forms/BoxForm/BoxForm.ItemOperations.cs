/*
 * These handlers delete, rename or share items through the Box integration service. Each one gets
 * an access token from the auth service, calls the service with the form's shared cancellation
 * token, and reports the outcome to the web view through ExecuteScript. A missing or empty token
 * stops the handler early with an object carrying only an error field. Other outcomes carry a
 * title, plus a message or a URL, so the page must handle both shapes. The delete and rename
 * handlers call LoadBoxItemsAsync only after a success, so a failure leaves the displayed list as
 * it was.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Services.BoxIntegrationService;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Elsa.Forms.BoxForm
{
    public sealed partial class BoxForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// フォルダ再帰削除
        /// </summary>
        private async Task OnDeleteFolderRecursiveAsync(string folderId, string folderName)
        {
            this.GetLogger()?.LogInformation("BoxForm.OnDeleteFolderRecursive: folderId=, folderName=", folderId, folderName);

            // A null result counts as failure: a null Status never equals "success", and the
            // message then falls back to the fixed text. The third argument, true, is the one
            // setting in which this call differs from the file deletion below.
            var accessToken = this._boxAuthService.GetAccessToken(); if (string.IsNullOrEmpty(accessToken)) { await this.ExecuteScript(new { error = "アクセストークンを取得できませんでした" }); return; } var deleteResult = await this._boxIntegrationService.DeleteFolderAsync(accessToken, folderId, true, this._cancellationTokenSource.Token); if (deleteResult?.Status != "success") { await this.ExecuteScript(new { title = "エラー", message = deleteResult?.Message ?? "フォルダの再帰削除に失敗しました" }); return; } await this.ExecuteScript(new { title = "完了", message = $"フォルダ '{folderName}' を削除しました" }); await this.LoadBoxItemsAsync();
        }

        /// <summary>
        /// ファイル削除
        /// </summary>
        private async Task OnDeleteFileAsync(string fileId, string fileName)
        {
            this.GetLogger()?.LogInformation("BoxForm.OnDeleteFile: fileId=, fileName=", fileId, fileName);

            // Success needs Status to be exactly "success". Any other value, including one that
            // differs only in case, takes the error path.
            var accessToken = this._boxAuthService.GetAccessToken(); if (string.IsNullOrEmpty(accessToken)) { await this.ExecuteScript(new { error = "アクセストークンを取得できませんでした" }); return; } var deleteResult = await this._boxIntegrationService.DeleteFileAsync(accessToken, fileId, this._cancellationTokenSource.Token); if (deleteResult?.Status != "success") { await this.ExecuteScript(new { title = "エラー", message = deleteResult?.Message ?? "ファイルの削除に失敗しました" }); return; } await this.ExecuteScript(new { title = "完了", message = $"ファイル '{fileName}' を削除しました" }); await this.LoadBoxItemsAsync();
        }

        /// <summary>
        /// フォルダ名更新
        /// </summary>
        private async Task OnUpdateFolderAsync(string folderId, string newName)
        {
            this.GetLogger()?.LogInformation("BoxForm.OnUpdateFolder: folderId=, newName=", folderId, newName);

            // Only a null result is treated as failure here, and no status field is checked. The
            // completion message shows the Name returned by the service rather than the requested
            // newName.
            var accessToken = this._boxAuthService.GetAccessToken(); if (string.IsNullOrEmpty(accessToken)) { await this.ExecuteScript(new { error = "アクセストークンを取得できませんでした" }); return; } var updateResult = await this._boxIntegrationService.UpdateFolderAsync(accessToken, folderId, newName, null, this._cancellationTokenSource.Token); if (updateResult == null) { await this.ExecuteScript(new { title = "エラー", message = "ファイル名の更新に失敗しました" }); return; } await this.ExecuteScript(new { title = "完了", message = $"ファイル '{updateResult.Name}' を更新しました" }); await this.LoadBoxItemsAsync();
        }

        /// <summary>
        /// ファイル名更新
        /// </summary>
        private async Task OnUpdateFileNameAsync(string fileId, string newName)
        {
            this.GetLogger()?.LogInformation("BoxForm.OnUpdateFileName: fileId=, newName=", fileId, newName);

            // The null argument after newName is passed unchanged. A non-null result counts as
            // success, and its Name is shown rather than newName.
            var accessToken = this._boxAuthService.GetAccessToken(); if (string.IsNullOrEmpty(accessToken)) { await this.ExecuteScript(new { error = "アクセストークンを取得できませんでした" }); return; } var updateResult = await this._boxIntegrationService.UpdateFileAsync(accessToken, fileId, newName, null, this._cancellationTokenSource.Token); if (updateResult == null) { await this.ExecuteScript(new { title = "エラー", message = "ファイル名の更新に失敗しました" }); return; } await this.ExecuteScript(new { title = "完了", message = $"ファイル '{updateResult.Name}' を更新しました" }); await this.LoadBoxItemsAsync();
        }

        /// <summary>
        /// 共有リンク設定
        /// </summary>
        private async Task OnSetSharedLinkAsync(string fileId, string access, string unsharedAtRaw)
        {
            this.GetLogger()?.LogInformation("BoxForm.OnSetSharedLink: fileId=, access=", fileId, access);

            // If unsharedAtRaw is empty or cannot be parsed, unsharedAt stays null and the link is
            // still requested. AssumeUniversal reads a value that has no offset as UTC, while a
            // value with an explicit offset keeps that offset. The list is not reloaded after this
            // call, and success returns the link URL instead of a message.
            var accessToken = this._boxAuthService.GetAccessToken(); if (string.IsNullOrEmpty(accessToken)) { await this.ExecuteScript(new { error = "アクセストークンを取得できませんでした" }); return; } DateTimeOffset? unsharedAt = null; if (!string.IsNullOrEmpty(unsharedAtRaw) && DateTimeOffset.TryParse(unsharedAtRaw, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed)) unsharedAt = parsed; var result = await this._boxIntegrationService.SetSharedLinkAsync(accessToken, fileId, access, unsharedAt, null, null, this._cancellationTokenSource.Token); if (result?.SharedLink == null) { await this.ExecuteScript(new { title = "エラー", message = "共有リンクの設定に失敗しました" }); return; } await this.ExecuteScript(new { title = "成功", url = result.SharedLink.Url });
        }
    }
}
