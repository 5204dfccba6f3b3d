/*
 * Three operations of a partial HTTP client that call a local BoxIntegration service through
 * BoxIntegrationApplication.CallAsync: saving a file to a Box path, a preflight SHA1 check, and
 * listing folder entries. Each one checks the session key, makes sure the service is running,
 * sends the request with ResolveSessionKey(sessionKey), and maps the JSON reply onto the public
 * result types. Missing input, a service that does not come up, a null or non-success response,
 * and exceptions raised inside the request block are logged and returned as null. Callers must
 * therefore treat null as failure.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace Elsa.Services.BoxIntegrationService
{
    /// <summary>
    /// BoxIntegrationService 的 HTTP 客戶端實作
    /// </summary>
    public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
    {
        /// <inheritdoc />
        public async Task<BoxFileDetail> SaveFileToBoxAsync(string savePath, string sessionKey, DateTimeOffset? writeTime = null, bool? autoConfirmRename = null, CancellationToken cancellationToken = default)
        {
            Logger?.LogInformation("[SaveFileToBoxAsync] 開始儲存檔案到 Box. savePath={SavePath}, writeTime={WriteTime}", savePath, writeTime);

            // 檢查必要參數
            if (string.IsNullOrEmpty(sessionKey))
            {
                Logger?.LogWarning("[SaveFileToBoxAsync] SessionKey 為空，請先設定 SessionKey");
                return null;
            }

            if (string.IsNullOrEmpty(savePath))
            {
                Logger?.LogWarning("[SaveFileToBoxAsync] savePath 為空");
                return null;
            }

            // 確保服務正在運行并等待服務启动完成
            if (!await EnsureServiceRunningAsync("[SaveFileToBoxAsync]", cancellationToken))
            {
                // EnsureServiceRunningAsync is awaited outside the try block, so an exception it
                // raises reaches the caller instead of becoming null.
                return null;
            }

            try
            {
                // The body carries only the timestamp and the rename flag. The path and sha1=true
                // go in the query string, where Uri.EscapeDataString turns "a b/c" into
                // "a%20b%2Fc" so the path stays a single parameter.
                var request = new SaveFileRequest();
                // WriteTimeUtc is set only when a time is given. The format yields milliseconds
                // plus a literal trailing Z, and InvariantCulture keeps the digits and separators
                // fixed whatever the current culture is.
                if (writeTime != null)
                    request.WriteTimeUtc = writeTime.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);
                // A null flag is passed through unchanged rather than defaulted to false.
                request.AutoConfirmRename = autoConfirmRename;

                // 準備請求內容
                using (var content = CreateStreamContent(request))
                {
                    // 發送請求到 /save_file 端點
                    using (var response = await BoxIntegrationApplication.CallAsync("save_file?path=" + Uri.EscapeDataString(savePath) + "&sha1=true", content, HttpMethod.Post, ResolveSessionKey(sessionKey), cancellationToken: cancellationToken))
                    {
                        // Status checking and JSON decoding are delegated to
                        // DecodeBoxFileDetailAsync, which gets the same log prefix so its messages
                        // line up with this method's.
                        return await DecodeBoxFileDetailAsync(response, "[SaveFileToBoxAsync]");
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch covers building the content, the call and the decoding. A cancellation
                // raised inside the try block is also turned into null here rather than thrown.
                Logger?.LogError(ex, "[SaveFileToBoxAsync] 儲存檔案到 Box 失敗");
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<BoxPreflightCheckResponse> PreflightCheckAsync(string localSha1, long fileSize, string boxPath, string sessionKey, CancellationToken cancellationToken = default)
        {
            Logger?.LogInformation("[PreflightCheckAsync] 開始預計算本地檔與遠端 SHA1. localSha1={LocalSha1}, boxPath={BoxPath}", localSha1, boxPath);

            if (string.IsNullOrEmpty(sessionKey))
            {
                Logger?.LogWarning("[PreflightCheckAsync] SessionKey 為空");
                return null;
            }

            // 确保服务正在运行并等待服务启动完成
            if (!BoxIntegrationApplication.IsRunning)
            {
                // The method waits only when the service is not already running, for at most 60
                // seconds. The check is done inline here instead of through
                // EnsureServiceRunningAsync.
                if (!await BoxIntegrationApplication.WaitUntilRunningAsync(TimeSpan.FromSeconds(60), cancellationToken))
                {
                    Logger?.LogWarning("[PreflightCheckAsync] BoxIntegration service is not running.");
                    return null;
                }
            }

            try
            {
                // 建構請求
                var preflightRequestBody = new
                {
                    sha1 = localSha1,
                    size = fileSize,
                    box_path = boxPath
                };

                // The anonymous object serializes to keys sha1, size and box_path, for example
                // {"sha1":"…","size":1024,"box_path":"/x"}.
                var responseBytes = JsonConvert.SerializeObject(preflightRequestBody);
                using (var preflightContent = new ByteArrayContent(
                    Encoding.UTF8.GetBytes(responseBytes)))
                {
                    // ByteArrayContent sets no content type of its own, so the JSON type is set
                    // explicitly.
                    preflightContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    // 調用 API
                    using (var preflightResponse = await BoxIntegrationApplication.CallAsync("preflight_check_local_sha1", preflightContent, HttpMethod.Post, ResolveSessionKey(sessionKey), cancellationToken: cancellationToken))
                    {
                        // CallAsync can yield null, and that case is treated as a failure before
                        // any property of the response is read.
                        if (preflightResponse == null)
                        {
                            Logger?.LogError("[PreflightCheckAsync] 預計算無回應");
                            return null;
                        }

                        // The response is logged before the status check, so failed calls are
                        // recorded too.
                        LogResponse(preflightResponse);

                        // 解析回應
                        if (!preflightResponse.IsSuccessStatusCode)
                        {
                            Logger?.LogError("[PreflightCheckAsync] 預計算失敗，狀態碼: {StatusCode}", preflightResponse.StatusCode);
                            return null;
                        }

                        var preflightResponseEncoding = Encoding.UTF8;

                        // The body is decoded as UTF-8 whatever charset header the response
                        // declares.
                        var preflightResponseBodyBytes = await preflightResponse.Content.ReadAsByteArrayAsync();
                        var preflightResponseBody = preflightResponseEncoding.GetString(preflightResponseBodyBytes);
                        preflightResponseEncoding = null;

                        // An empty body deserializes to null and is rejected by the check that
                        // follows.
                        var resp = JsonConvert.DeserializeObject<PreflightCheckResponse>(preflightResponseBody);

                        if (resp == null)
                        {
                            Logger?.LogError("[PreflightCheckAsync] 預計算失敗，無法解析回應");
                            return null;
                        }


                        // Status and Message are copied as-is without being checked, unlike
                        // ListBoxFolderAsync, which requires "ok". A missing Conflict stays null;
                        // otherwise its three fields are copied into a new BoxConflictInfo.
                        var ret = new BoxPreflightCheckResponse()
                        {
                            Status = resp.Status,
                            Message = resp.Message,
                            Conflict = resp.Conflict == null ? null : new BoxConflictInfo()
                            {
                                ExistingFileId = resp.Conflict.ExistingFileId,
                                Sha1 = resp.Conflict.Sha1,
                                ErrorCode = resp.Conflict.ErrorCode
                            }
                        };
                        return ret;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "[PreflightCheckAsync] 預計算兩個檔案之 SHA1 失敗");
                return null;
            }
        }

        /// <inheritdoc />
        public async Task<List<BoxItemEntry>> ListBoxFolderAsync(string sessionKey, CancellationToken cancellationToken = default)
        {
            Logger?.LogInformation("[ListBoxFolderAsync] 用 URL 路徑列出 Box 資料夾");

            if (string.IsNullOrEmpty(sessionKey))
            {
                Logger?.LogWarning("[ListBoxFolderAsync] SessionKey 为空");
                return null;
            }

            // 确保服务正在运行并等待服务启动完成
            if (!BoxIntegrationApplication.IsRunning)
            {
                if (!await BoxIntegrationApplication.WaitUntilRunningAsync(TimeSpan.FromSeconds(60), cancellationToken))
                {
                    Logger?.LogWarning("[ListBoxFolderAsync] BoxIntegration service is not running.");
                    return null;
                }
            }

            try
            {
                // This is a GET with no content. ResponseContentRead makes the call return only
                // after the whole body is buffered.
                using (var response = await BoxIntegrationApplication.CallAsync("list_box_folder_entries", null, HttpMethod.Get, ResolveSessionKey(sessionKey), completionOption: HttpCompletionOption.ResponseContentRead, cancellationToken: cancellationToken))
                {
                    if (response == null)
                    {
                        Logger?.LogError("[ListBoxFolderAsync] API 呼叫無回應");
                        return null;
                    }

                    // As in PreflightCheckAsync, the response is logged before its status is
                    // checked.
                    LogResponse(response);

                    if (!response.IsSuccessStatusCode)
                    {
                        Logger?.LogError("[ListBoxFolderAsync] API 呼叫失敗，狀態碼: {StatusCode}", response.StatusCode);
                        return null;
                    }

                    var encoding = Encoding.UTF8;
                    var responseBytes = await response.Content.ReadAsByteArrayAsync();
                    var responseContent = encoding.GetString(responseBytes);
                    encoding = null;
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ListBoxFolderEntriesResponse>(
                                            responseContent);
                    // Only the exact, case-sensitive status "ok" counts as success. Any other
                    // value, or an unparsable body, is logged with the service's message and
                    // returns null.
                    if (result == null || result.Status != "ok")
                    {
                        Logger?.LogError("[ListBoxFolderAsync] Wrapper 返回失敗: {Message}", result?.Message);
                        return null;
                    }

                    // 轉換為 BoxItemEntry 列表
                    var entries = new List<BoxItemEntry>();
                    // A null Files list yields an empty list rather than null, so a null return
                    // from this method always means failure.
                    if (result.Files != null)
                    {
                        foreach (var file in result.Files)
                        {
                            // Only Type, Id and Name are copied into each BoxItemEntry.
                            entries.Add(new BoxItemEntry
                            {
                                Type = file.Type,
                                Id = file.Id,
                                Name = file.Name
                            });
                        }
                    }
                    return entries;
                }
            }
            catch (Exception ex)
            {
                // Failures in the call, the read or the deserialization all end here as null.
                Logger?.LogError(ex, "[ListBoxFolderAsync] Get 資料夾內含的檔案和資料夾失敗");
                return null;
            }
        }
    }
}
