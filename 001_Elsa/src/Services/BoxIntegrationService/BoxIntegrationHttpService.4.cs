/*
 * Deletes Box files and folders through the shared Box HTTP client and turns Box JSON responses
 * into result objects. Each public delete method logs the request, returns null for an empty token
 * or id, waits for configuration through WaitConfigInit, sends a DELETE and hands the response to
 * the two-argument CheckStatusCode. That helper, like ParseFileDetail and ParseFolderInfo, returns
 * null for a null or non-success response and otherwise decodes the body as UTF-8 JSON. In the
 * delete methods any thrown exception is logged and also reported as null, so callers see a single
 * null for every kind of failure.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.BoxIntegrationService
{
    public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
    {
        public async Task<BoxOperationResult> RemoveFile(string fileId, string accessToken, CancellationToken cancellationToken)
        {
            _logger?.LogInformation("RemoveFile，文件ID：{0}", fileId);
            // The token is checked before the id, so with both empty only the token warning is
            // logged; either way the caller gets null, the same as a failed call.
            if (string.IsNullOrEmpty(accessToken))
            {
                _logger?.LogWarning("accessToken不能为空!");
                return null;
            }
            if (string.IsNullOrEmpty(fileId))
            {
                _logger?.LogWarning("fileId不能为空!");
                return null;
            }
            // If configuration is not ready, null is returned and no request is sent.
            if (!await WaitConfigInit(nameof(RemoveFile), cancellationToken)) return null;
            try
            {
                // The response is disposed when the try block ends, which is after CheckStatusCode
                // has been awaited and has read the body.
                using var response = await _boxHttpClient.CallAsync($"/files/{fileId}", null, HttpMethod.Delete, GetHeaders(accessToken), HttpCompletionOption.ResponseContentRead, cancellationToken);
                return await CheckStatusCode(response, nameof(RemoveFile));
            }
            catch (Exception exception)
            {
                // Exceptions from the request or from parsing, including cancellation raised by
                // CallAsync, are caught here, logged and turned into null.
                _logger?.LogError(exception, "RemoveFile，errorMessage：");
                return null;
            }
        }

        public async Task<BoxOperationResult> RemoveFolderOrFile(string fileId, bool isFolder, string accessToken, CancellationToken cancellationToken)
        {
            _logger?.LogInformation("RemoveFolderOrFile，资源ID：{0}，是否是文件夹：{1}", fileId, isFolder);
            if (string.IsNullOrEmpty(accessToken))
            {
                _logger?.LogWarning("AccessToken不能为空!");
                return null;
            }
            if (string.IsNullOrEmpty(fileId))
            {
                _logger?.LogWarning("fileId不能为空!");
                return null;
            }
            if (!await WaitConfigInit(nameof(RemoveFolderOrFile), cancellationToken)) return null;
            try
            {
                // For example, id "123" with isFolder true gives "/folders/123?recursive=true",
                // which asks Box to delete the folder together with its contents. With isFolder
                // false it gives "/files/123", the same request RemoveFile sends.
                var url = isFolder ? $"/folders/{fileId}?recursive=true" : $"/files/{fileId}";
                using var response = await _boxHttpClient.CallAsync(url, null, HttpMethod.Delete, GetHeaders(accessToken), HttpCompletionOption.ResponseContentRead, cancellationToken);
                return await CheckStatusCode(response, nameof(RemoveFolderOrFile));
            }
            catch (Exception exception)
            {
                _logger?.LogError(exception, "RemoveFolderOrFile，errorMessage：");
                return null;
            }
        }

        private async Task<BoxFileDetail> ParseFileDetail(HttpResponseMessage operationResult, string methodName)
        {
            if (operationResult == null)
            {
                _logger?.LogError("operationResult null,method:{0}", methodName);
                return null;
            }

            CheckStatusCode(operationResult);

            if (!operationResult.IsSuccessStatusCode)
            {
                _logger?.LogError("callBoxfail,method:{0},operationResult.StatusCode:{1}", methodName, operationResult.StatusCode);
                return null;
            }

            // The body is read as raw bytes and decoded as UTF-8 whatever charset the response
            // declares.
            var jsonStr = await operationResult.Content.ReadAsByteArrayAsync();

            var jsonContent = Encoding.UTF8.GetString(jsonStr);

            var allData = JsonConvert.DeserializeObject<BoxDataResponse>(jsonContent);
            if (allData == null)
            {
                _logger?.LogError("deserialize fail,method:{0}", methodName);
                return null;
            }
            // Deserialization gave a non-null object, so the Box message in the log explains why
            // Type did not equal BoxFolderType or Data was missing.
            if (allData.Type != BoxIntegrationService.BoxFolderType || allData.Data == null)
            {
                _logger?.LogError("parse data fail,method:{0},message:{1}", methodName, allData.Message);
                return null;
            }

            // Only Data is mapped; the outer Type and Message are not carried into the result.
            return ToBoxFileDetail(allData.Data);
        }

        private async Task<BoxFolderInfo> ParseFolderInfo(HttpResponseMessage operationResult, string methodName)
        {
            if (operationResult == null)
            {
                _logger?.LogError("operationResult null,method:{0}", methodName);
                return null;
            }

            CheckStatusCode(operationResult);
            
            if (!operationResult.IsSuccessStatusCode)
            {
                _logger?.LogError("callBoxfail,method:{0},operationResult.StatusCode:{1}", methodName, operationResult.StatusCode);
                return null;
            }
            
            var jsonStr = await operationResult.Content.ReadAsByteArrayAsync();
            
            var jsonContent = Encoding.UTF8.GetString(jsonStr);

            var allData = JsonConvert.DeserializeObject<BoxDataResponse>(jsonContent);
            // Unlike ParseFileDetail, the null test shares one branch with the type test, so the
            // log uses allData?.Message to avoid a null dereference.
            if (allData == null || allData.Type != BoxIntegrationService.BoxFolderType|| allData.Data==null)
            {
                _logger?.LogError("parse data fail,method:{0},message:{1}", methodName, allData?.Message);    
                return null;
            }

            // ParentId stays null when the response has no Parent, for example for a root folder.
            var folderInfo = new BoxFolderInfo()
            {
                Type = allData.Data.Type,
                Id = allData.Data.Id,
                Name = allData.Data.Name,
                ParentId = allData.Data.Parent?.Id,
            };
            return folderInfo;
        }

        private async Task<BoxOperationResult> CheckStatusCode(HttpResponseMessage operationResult, string methodName)
        {
            if (operationResult == null)
            {
                _logger?.LogError("operationResult null,method:{0}", methodName);
                return null;
            }

            CheckStatusCode(operationResult);

            if (!operationResult.IsSuccessStatusCode)
            {
                _logger?.LogError("callBoxfail,method:{0},operationResult.StatusCode:{1}", methodName, operationResult.StatusCode);
                return null;
            }

            var jsonStr = await operationResult.Content.ReadAsByteArrayAsync();
            
            var jsonContent = Encoding.UTF8.GetString(jsonStr);
            
            // Box can report failure in the body even when the HTTP status is a success. The
            // result copies only Status and Message, so the caller must inspect Status itself.
            var operation = JsonConvert.DeserializeObject<BoxOperationResponse>(jsonContent);
            if (operation == null)
            {
                _logger?.LogError("deserialize fail,method:{0}", methodName);
                return null;
            }
            return new BoxOperationResult()
            {
                Status = operation.Status,
                Message = operation.Message,
            };
        }
    }
}
