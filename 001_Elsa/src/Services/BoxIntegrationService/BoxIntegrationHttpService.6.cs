/*
 * Implements four read-only Box calls: current user, file detail, file versions and folder items.
 * Each method first rejects an empty token or id and then waits until the proxy can take requests.
 * The first two methods use ValidateAccessAsync for this, and the last two wait on the proxy's
 * running state. Each then sends a GET through boxHttpClientProxy with GetBoxUrl(accessToken) and
 * decodes the UTF-8 JSON body into the nested response classes at the bottom. The response is
 * mapped to the public result types. Failures are logged and returned as null instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.BoxIntegrationService
{
    public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
    {
        /// <summary>
        /// Returns null on an empty token, a failed access check, a null response, a non-success
        /// status, a missing Data object, or any exception in the try block. Unlike the versions
        /// and folder methods, it never compares Code with SuccessCode, so success depends only on
        /// Data being present.
        /// </summary>
        public async Task<BoxUserInfo?> GetUserInfoAsync(string accessToken, CancellationToken cancellationToken = default)
        {
            logger?.LogInformation("BoxIntegrationHttpService.GetUserInfoAsync: 开始请求"); /* trans ignore */
            // Only null or "" are rejected here, so a token of " " passes on to the request.
            if (string.IsNullOrEmpty(accessToken))
            {
                logger?.LogWarning("BoxIntegrationHttpService.GetUserInfoAsync: AccessToken未设置"); /* trans ignore */
                return null;
            }

            // This check sits outside the try block. Anything it throws, including cancellation,
            // therefore reaches the caller instead of being logged and turned into null.
            if (!await ValidateAccessAsync(nameof(BoxIntegrationHttpService), cancellationToken)) /* trans ignore */
                return null;

            try
            {
                using HttpResponseMessage? responseModel = await boxHttpClientProxy.CallAsync(
                    "/user",
                    null,
                    HttpMethod.Get,
                    GetBoxUrl(accessToken),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken);

                // A null response is logged separately from a bad status code, so the two failures
                // can be told apart in the log.
                if (responseModel == null)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetUserInfoAsync: HTTP请求失败"); /* trans ignore */
                    return null;
                }

                // Anything this helper throws is caught by the catch below and becomes null. The
                // IsSuccessStatusCode check that follows handles only the non-success responses
                // the helper lets through.
                EnsureSuccessOrThrowBusinessException(responseModel);
                if (!responseModel.IsSuccessStatusCode)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetUserInfoAsync: HTTP请求失败, 状态码={StatusCode}", responseModel.StatusCode); /* trans ignore */
                    return null;
                }

                // The bytes are decoded as UTF-8 regardless of any charset in the Content-Type
                // header. The content was already buffered by ResponseContentRead.
                Encoding encoding = Encoding.UTF8;
                var contentBytes = await responseModel.Content.ReadAsByteArrayAsync(); /* trans ignore */
                var contentString = encoding.GetString(contentBytes);
                // Newtonsoft returns null for an empty body and throws on malformed JSON. Both
                // cases end in null, through the Data check or through the catch.
                var responseObj = JsonConvert.DeserializeObject<BoxUserResponse>(contentString);
                if (responseObj?.Data == null)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetUserInfoAsync: API响应解析失败"); /* trans ignore */
                    return null;
                }

                // Only the four Data fields are copied; Code and Message from the body are
                // dropped.
                return new BoxUserInfo
                {
                    Id = responseObj.Data.Id,
                    Name = responseObj.Data.Name,
                    Login = responseObj.Data.Login,
                    AvatarUrl = responseObj.Data.AvatarUrl
                };
            }
            catch (Exception ex)
            {
                // Callers receive the same null for exceptions as for validation failures, so the
                // log is the only place that tells them apart.
                logger?.LogError(ex, "BoxIntegrationHttpService.GetUserInfoAsync: HTTP请求异常"); /* trans ignore */
                return null;
            }
        }

        /// <summary>
        /// Applies the same token and access guards as GetUserInfoAsync plus a fileId check. Status
        /// handling and JSON parsing are handed to ParseFileDetailAsync.
        /// </summary>
        public async Task<BoxFileDetail?> GetFileDetailAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
        {
            logger?.LogInformation("BoxIntegrationHttpService.GetFileDetailAsync: 开始请求, FileId={FileId}", fileId); /* trans ignore */
            if (string.IsNullOrEmpty(accessToken))
            {
                logger?.LogWarning("BoxIntegrationHttpService.GetFileDetailAsync: AccessToken未设置"); /* trans ignore */
                return null;
            }

            if (string.IsNullOrEmpty(fileId))
            {
                logger?.LogWarning("BoxIntegrationHttpService.GetFileDetailAsync: FileId未设置"); /* trans ignore */
                return null;
            }

            if (!await ValidateAccessAsync(nameof(BoxIntegrationHttpService), cancellationToken)) /* trans ignore */
                return null;

            try
            {
                using HttpResponseMessage? responseModel = await boxHttpClientProxy.CallAsync(
                    "/files/" + fileId,
                    null,
                    HttpMethod.Get,
                    GetBoxUrl(accessToken),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken);

                // The parse is awaited inside the using scope, so the response is disposed only
                // after ParseFileDetailAsync has finished with it. The response may still be null
                // at this point, because no null check precedes the call.
                return await ParseFileDetailAsync(responseModel, nameof(BoxIntegrationHttpService));
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "BoxIntegrationHttpService.GetFileDetailAsync: HTTP请求异常"); /* trans ignore */
                return null;
            }
        }

        /// <summary>
        /// An empty list means the call succeeded with no entries, while null means some failure.
        /// Callers must keep these two outcomes distinct.
        /// </summary>
        public async Task<List<BoxFileVersionEntry>?> GetFileVersionsAsync(string accessToken, string fileId, CancellationToken cancellationToken = default)
        {
            logger?.LogInformation("BoxIntegrationHttpService.GetFileVersionsAsync: 开始请求, FileId={FileId}", fileId); /* trans ignore */
            if (string.IsNullOrEmpty(accessToken))
            {
                logger?.LogWarning("BoxIntegrationHttpService.GetFileVersionsAsync: AccessToken未设置"); /* trans ignore */
                return null;
            }

            if (string.IsNullOrEmpty(fileId))
            {
                logger?.LogWarning("BoxIntegrationHttpService.GetFileVersionsAsync: FileId未设置"); /* trans ignore */
                return null;
            }

            // 等待HttpSaasService初始化完成
            if (!boxHttpClientProxy.IsRunning)
            {
                // The call waits only when the proxy is not yet running, for at most 60 seconds. A
                // false result returns null. Because this is outside the try block, cancellation
                // during the wait propagates to the caller.
                var initSuccess = await boxHttpClientProxy.WaitUntilRunningAsync(TimeSpan.FromSeconds(60), cancellationToken);
                if (!initSuccess)
                {
                    logger?.LogWarning("BoxIntegrationHttpService.GetFileVersionsAsync: HttpSaasService初始化超时");
                    return null;
                }
            }

            try
            {
                using HttpResponseMessage? responseModel = await boxHttpClientProxy.CallAsync(
                    "/files/versions/" + fileId,
                    null,
                    HttpMethod.Get,
                    GetBoxUrl(accessToken),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken);

                if (responseModel == null)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetFileVersionsAsync: HTTP请求失败"); /* trans ignore */
                    return null;
                }

                EnsureSuccessOrThrowBusinessException(responseModel);
                if (!responseModel.IsSuccessStatusCode)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetFileVersionsAsync: HTTP请求失败, 状态码={StatusCode}", responseModel.StatusCode); /* trans ignore */
                    return null;
                }

                Encoding encoding = Encoding.UTF8;
                var contentBytes = await responseModel.Content.ReadAsByteArrayAsync(); /* trans ignore */
                var contentString = encoding.GetString(contentBytes);
                var responseObj = JsonConvert.DeserializeObject<BoxFileVersionsResponse>(contentString);
                // Both the HTTP status and the Code in the body must indicate success. A 200
                // response whose Code differs from SuccessCode still yields null, with the body's
                // Message logged.
                if (responseObj == null || responseObj.Code != SuccessCode)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetFileVersionsAsync: API响应解析失败或返回错误: {Error}", responseObj?.Message);
                    return null;
                }

                var result = new List<BoxFileVersionEntry>();
                if (responseObj.Entries != null)
                {
                    foreach (var entry in responseObj.Entries)
                    {
                        // Entries keep the order of the response. A null ModifiedBy gives a null
                        // ModifiedByName. Size and ModifiedAt are passed through unparsed, and
                        // ModifiedAt stays a string.
                        result.Add(new BoxFileVersionEntry
                        {
                            Id = entry.Id,
                            VersionNumber = entry.VersionNumber,
                            Name = entry.Name,
                            Size = entry.Size,
                            ModifiedAt = entry.ModifiedAt,
                            ModifiedByName = entry.ModifiedBy?.Name
                        });
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "BoxIntegrationHttpService.GetFileVersionsAsync: HTTP请求异常"); /* trans ignore */
                return null;
            }
        }

        /// <summary>
        /// Shares the structure of GetFileVersionsAsync: the proxy wait, the two success checks,
        /// and an empty list for a null Entries.
        /// </summary>
        public async Task<List<BoxItemEntry>?> GetFolderItemsAsync(string accessToken, string folderId, CancellationToken cancellationToken = default)
        {
            logger?.LogInformation("BoxIntegrationHttpService.GetFolderItemsAsync: 开始请求, FolderId={FolderId}", folderId); /* trans ignore */
            if (string.IsNullOrEmpty(accessToken))
            {
                logger?.LogWarning("BoxIntegrationHttpService.GetFolderItemsAsync: AccessToken未设置"); /* trans ignore */
                return null;
            }

            if (string.IsNullOrEmpty(folderId))
            {
                logger?.LogWarning("BoxIntegrationHttpService.GetFolderItemsAsync: FolderId未设置"); /* trans ignore */
                return null;
            }

            // 等待HttpSaasService初始化完成
            if (!boxHttpClientProxy.IsRunning)
            {
                var initSuccess = await boxHttpClientProxy.WaitUntilRunningAsync(TimeSpan.FromSeconds(60), cancellationToken);
                if (!initSuccess)
                {
                    logger?.LogWarning("BoxIntegrationHttpService.GetFolderItemsAsync: HttpSaasService初始化超时");
                    return null;
                }
            }

            try
            {
                using HttpResponseMessage? responseModel = await boxHttpClientProxy.CallAsync(
                    "/folders/items/" + folderId,
                    null,
                    HttpMethod.Get,
                    GetBoxUrl(accessToken),
                    HttpCompletionOption.ResponseContentRead,
                    cancellationToken);

                if (responseModel == null)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetFolderItemsAsync: HTTP请求失败"); /* trans ignore */
                    return null;
                }

                EnsureSuccessOrThrowBusinessException(responseModel);
                if (!responseModel.IsSuccessStatusCode)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetFolderItemsAsync: HTTP请求失败, 状态码={StatusCode}", responseModel.StatusCode); /* trans ignore */
                    return null;
                }

                Encoding encoding = Encoding.UTF8;
                var contentBytes = await responseModel.Content.ReadAsByteArrayAsync(); /* trans ignore */
                var contentString = encoding.GetString(contentBytes);
                var responseObj = JsonConvert.DeserializeObject<BoxFolderItemsResponse>(contentString);
                if (responseObj == null || responseObj.Code != SuccessCode)
                {
                    logger?.LogError("BoxIntegrationHttpService.GetFolderItemsAsync: API响应解析失败或返回错误: {Error}", responseObj?.Message);
                    return null;
                }

                var result = new List<BoxItemEntry>();
                if (responseObj.Entries != null)
                {
                    foreach (var entry in responseObj.Entries)
                    {
                        // Every entry is copied whatever its Type, so files and other kinds are
                        // returned together, with no filtering here.
                        result.Add(new BoxItemEntry
                        {
                            Type = entry.Type,
                            Id = entry.Id,
                            Name = entry.Name
                        });
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "BoxIntegrationHttpService.GetFolderItemsAsync: HTTP请求异常"); /* trans ignore */
                return null;
            }
        }

        /// <summary>
        /// Code is a non-nullable int, so a body without a code field deserializes it as 0. That
        /// passes the SuccessCode check only if SuccessCode is 0.
        /// </summary>
        public class BoxFileVersionsResponse
        {
            public int Code { get; set; }
            public string? Message { get; set; }
            public List<BoxFileVersionItem>? Entries { get; set; }
        }

        /// <summary>
        /// Every property is nullable, so missing JSON fields become null instead of failing
        /// deserialization. Newtonsoft matches property names case-insensitively by default.
        /// </summary>
        public class BoxFileVersionItem
        {
            public string? Id { get; set; }
            public string? VersionNumber { get; set; }
            public string? Name { get; set; }
            public long? Size { get; set; }
            public string? ModifiedAt { get; set; }
            public BoxModifiedByInfo? ModifiedBy { get; set; }
        }

        public class BoxModifiedByInfo
        {
            public string? Name { get; set; }
        }

        /// <summary>
        /// Has the same Code and Message shape as BoxFileVersionsResponse, and GetFolderItemsAsync
        /// checks Code against SuccessCode in the same way.
        /// </summary>
        public class BoxFolderItemsResponse
        {
            public int Code { get; set; }
            public string? Message { get; set; }
            public List<BoxFolderItem>? Entries { get; set; }
        }

        public class BoxFolderItem
        {
            public string? Type { get; set; }
            public string? Id { get; set; }
            public string? Name { get; set; }
        }

        /// <summary>
        /// Code and Message are deserialized but never read, because GetUserInfoAsync tests only
        /// Data.
        /// </summary>
        public class BoxUserResponse
        {
            public int Code { get; set; }
            public string? Message { get; set; }
            public BoxUserData? Data { get; set; }

            /// <summary>
            /// Nested inside BoxUserResponse, so outside code refers to it as
            /// BoxUserResponse.BoxUserData.
            /// </summary>
            public class BoxUserData
            {
                public string? Id { get; set; }
                public string? Name { get; set; }
                public string? Login { get; set; }
                public string? AvatarUrl { get; set; }
            }
        }
    }
}
