/*
 * Implements four Box write operations: creating a shared link, deleting a file, and changing the
 * name and description of a file or a folder. Each method follows the same path. It logs the
 * intent, then returns null with a warning if the credentials or the id are empty. Next it makes
 * sure a session is started, sends one HTTP request through _boxHttpClient with a token taken from
 * the credentials, and converts the response into a detail object. Every failure path returns null
 * instead of throwing, so callers must read null as "the operation did not succeed".
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.BoxIntegrationService
{
    /// <summary>
    /// Сервис для взаимодействия с Box через REST API
    /// </summary>
    public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
    {
        /// <summary>
        /// Создает общую ссылку на файл
        /// </summary>
        /// <param name="fileId">ID файла в Box</param>
        /// <param name="access">Уровень доступа по ссылке</param>
        /// <param name="credentialsJson">Учетные данные для доступа к Box</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <param name="unsharedAt">Дата окончания действия ссылки (опционально)</param>
        /// <param name="password">Пароль для ссылки (опционально)</param>
        /// <param name="canDownload">Разрешено ли скачивание (опционально)</param>
        /// <returns>Детали файла</returns>
        public async Task<BoxFileDetail> CreateSharedLinkAsync(string fileId, string access, string credentialsJson, CancellationToken cancellationToken = default, DateTimeOffset? unsharedAt = null, string password = null, bool? canDownload = null)
        {
            // The log runs before any validation, so even rejected calls are recorded with their
            // fileId and access value.
            _logger?.LogInformation(LogMessages.CreatingSharedLink, fileId, access);

            // Credentials are checked before the id; when both are empty, only the credentials
            // warning is logged.
            if (string.IsNullOrEmpty(credentialsJson))
            {
                _logger?.LogWarning(LogMessages.CredentialsNotProvided);
                return null;
            }

            if (string.IsNullOrEmpty(fileId))
            {
                _logger?.LogWarning(LogMessages.FileIdNotProvided);
                return null;
            }

            // The session is started only after both argument checks pass, so invalid calls never
            // start one; a false result returns null without a log line of its own here.
            if (!await StartSessionIfNotStartedAsync(nameof(CreateSharedLinkAsync), cancellationToken))
            {
                return null;
            }

            // The catch also takes OperationCanceledException, which derives from Exception, so a
            // cancelled call yields null rather than propagating the cancellation.
            try
            {
                // Optional values are copied as given, and a null unsharedAt stays null through
                // the ?. chain. A supplied time is converted to UTC and the Z is written as a
                // literal, so 15:30:00 at offset +03:00 is sent as T12:30:00Z.
                var request = new SharedLinkRequest
                {
                    Access = access,
                    UnsharedAt = unsharedAt?.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                    Password = password,
                    CanDownload = canDownload
                };

                // The content and the response are disposed when the try block ends, after
                // deserialization has finished with them.
                using var content = CreateJsonContent(request);

                // The URL joins FilesUrl, the raw fileId and SharedLinkQuery without escaping, and
                // uses PUT. ResponseContentRead makes the call return only after the whole body is
                // buffered.
                using var httpResponse = await _boxHttpClient.CallAsync(
                    $"{BoxStors.FilesUrl}{fileId}{BoxStors.SharedLinkQuery}",
                    content,
                    HttpMethod.Put,
                    GetAccessToken(credentialsJson),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken
                );

                // The response is passed to the shared file-detail helper together with this
                // method's name, and its result is returned unchanged.
                return await DeserializeFileDetailAsync(httpResponse, nameof(CreateSharedLinkAsync));
            }
            catch (Exception ex)
            {
                // The error log carries the exception but not the fileId; the id appears only in
                // the earlier information log.
                _logger?.LogError(ex, LogMessages.ErrorWhileCreatingSharedLink);
                return null;
            }
        }

        /// <summary>
        /// Удаляет файл по fileId
        /// </summary>
        /// <param name="fileId">ID файла в Box</param>
        /// <param name="credentialsJson">Учетные данные для доступа к Box</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Информация об файле</returns>
        public async Task<BoxFileDetail> DeleteFileAsync(string fileId, string credentialsJson, CancellationToken cancellationToken = default)
        {
            // Same guard order as the shared link method: log, credentials, id, session.
            _logger?.LogInformation(LogMessages.DeletingFile, fileId);

            if (string.IsNullOrEmpty(credentialsJson))
            {
                _logger?.LogWarning(LogMessages.CredentialsNotProvided);
                return null;
            }

            if (string.IsNullOrEmpty(fileId))
            {
                _logger?.LogWarning(LogMessages.FileIdNotProvided);
                return null;
            }

            if (!await StartSessionIfNotStartedAsync(nameof(DeleteFileAsync), cancellationToken))
            {
                return null;
            }

            try
            {
                // DELETE sends null content, so no request body is built; the URL appends
                // DeleteFileSuffix to the file id.
                using var httpResponse = await _boxHttpClient.CallAsync(
                    $"{BoxStors.FilesUrl}{fileId}{BoxStors.DeleteFileSuffix}",
                    null,
                    HttpMethod.Delete,
                    GetAccessToken(credentialsJson),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken
                );

                // Even for a delete, the result goes through the file-detail helper, so the return
                // type is the same as for the other file operations.
                return await DeserializeFileDetailAsync(httpResponse, nameof(DeleteFileAsync));
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, LogMessages.ErrorWhileDeletingFile);
                return null;
            }
        }

        /// <summary>
        /// Обновляет имя и описание файла
        /// </summary>
        /// <param name="fileId">ID файла в Box</param>
        /// <param name="name">Новое имя файла (или null)</param>
        /// <param name="description">Новое описание файла (или null)</param>
        /// <param name="credentialsJson">Учетные данные для доступа к Box</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Детали файла</returns>
        public async Task<BoxFileDetail> UpdateFileAsync(string fileId, string name, string description, string credentialsJson, CancellationToken cancellationToken = default)
        {
            // Only whether name and description were supplied is logged, not their values.
            _logger?.LogInformation(LogMessages.UpdatingFile, fileId, name != null, description != null);

            if (string.IsNullOrEmpty(credentialsJson))
            {
                _logger?.LogWarning(LogMessages.CredentialsNotProvided);
                return null;
            }

            if (string.IsNullOrEmpty(fileId))
            {
                _logger?.LogWarning(LogMessages.FileIdNotProvided);
                return null;
            }

            if (!await StartSessionIfNotStartedAsync(nameof(UpdateFileAsync), cancellationToken))
            {
                return null;
            }

            try
            {
                // Both fields are copied as given, including null. Nothing requires at least one
                // of them to be set, so a call with both null still sends a PUT.
                var request = new FileUpdateRequest
                {
                    Name = name,
                    Description = description
                };

                using var content = CreateJsonContent(request);

                // The file resource URL here has no suffix, unlike the shared link and delete
                // calls.
                using var httpResponse = await _boxHttpClient.CallAsync(
                    $"{BoxStors.FilesUrl}{fileId}",
                    content,
                    HttpMethod.Put,
                    GetAccessToken(credentialsJson),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken
                );

                return await DeserializeFileDetailAsync(httpResponse, nameof(UpdateFileAsync));
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, LogMessages.ErrorWhileUpdatingFile);
                return null;
            }
        }

        /// <summary>
        /// Обновляет имя и описание папки
        /// </summary>
        /// <param name="folderId">ID папки</param>
        /// <param name="name">Новое имя папки (или null)</param>
        /// <param name="description">Новое описание папки (или null)</param>
        /// <param name="credentialsJson">Учетные данные для доступа к Box</param>
        /// <param name="cancellationToken">Токен отмены</param>
        /// <returns>Информация о папке</returns>
        public async Task<BoxFolderInfo> UpdateFolderAsync(string folderId, string name, string description, string credentialsJson, CancellationToken cancellationToken = default)
        {
            _logger?.LogInformation(LogMessages.UpdatingFolder, folderId, name != null, description != null);

            if (string.IsNullOrEmpty(credentialsJson))
            {
                _logger?.LogWarning(LogMessages.CredentialsNotProvided);
                return null;
            }

            // Folders have their own warning message, FolderIdNotProvided, in place of the file
            // one.
            if (string.IsNullOrEmpty(folderId))
            {
                _logger?.LogWarning(LogMessages.FolderIdNotProvided);
                return null;
            }

            if (!await StartSessionIfNotStartedAsync(nameof(UpdateFolderAsync), cancellationToken))
            {
                return null;
            }

            try
            {
                // This mirrors the file update but uses the folder request type, with the same
                // pass-through of null name or description.
                var request = new FolderUpdateRequest
                {
                    Name = name,
                    Description = description
                };

                using var content = CreateJsonContent(request);

                // The URL is built from FoldersUrl instead of FilesUrl, again with the raw id
                // appended.
                using var httpResponse = await _boxHttpClient.CallAsync(
                    $"{BoxStors.FoldersUrl}{folderId}",
                    content,
                    HttpMethod.Put,
                    GetAccessToken(credentialsJson),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken
                );

                // The folder helper produces a BoxFolderInfo rather than a BoxFileDetail, which
                // matches this method's return type.
                return await DeserializeFolderInfoAsync(httpResponse, nameof(UpdateFolderAsync));
            }
            catch (Exception ex)
            {
                // As in the other methods, any exception from building the request, calling or
                // deserializing ends here as a logged error and a null result.
                _logger?.LogError(ex, LogMessages.ErrorWhileUpdatingFolder);
                return null;
            }
        }
    }
}
