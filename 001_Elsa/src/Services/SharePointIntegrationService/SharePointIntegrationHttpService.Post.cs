using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.SharePointIntegrationService
{
    public partial class SharePointIntegrationHttpService
    {
        /// <summary>
        /// Posts the query as JSON with the stored-token headers and reads the answer as TResult.
        /// As in the downloads, refreshed tokens are stored before the status is checked. Null when
        /// the call was not made or the server answered a failure status.
        /// </summary>
        private async Task<TResult?> PostAsync<TQuery, TResult>(string endpoint, TQuery query, CancellationToken cancellationToken)
            where TResult : class
        {
            using var content = CreateByteArrayContent(SerializeJsonData(query));
            using var response = await CallWithHeadersAsync(endpoint, content, GetAccessTokenHeaders(), cancellationToken).ConfigureAwait(false);

            if (response == null)
            {
                return null;
            }

            ProcessTokens(response);
            if (!response.IsSuccessStatusCode)
            {
                Log.LogWarning("SharePoint 호출 실패 - Path: {Path}, StatusCode: {StatusCode}", endpoint, response.StatusCode);
                return null;
            }

            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<TResult>(json, SnakeCaseSettings);
        }
    }
}
