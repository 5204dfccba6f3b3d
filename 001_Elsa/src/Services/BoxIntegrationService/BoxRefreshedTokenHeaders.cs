using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace Elsa.Services.BoxIntegrationService
{
    /// <summary>
    /// Reads the Box tokens the Elsa server sends back on a reply after it refreshed them.
    /// </summary>
    internal static class BoxRefreshedTokenHeaders
    {
        private const string NewAccessTokenHeader = "X-Box-New-Access-Token";

        private const string NewRefreshTokenHeader = "X-Box-New-Refresh-Token";

        private const string NewExpiresAtHeader = "X-Box-New-Token-Expires-At";

        /// <summary>
        /// False when the reply carries no new access token. The refresh token and the expiry
        /// (Unix seconds) are optional and come back null when absent or unreadable.
        /// </summary>
        public static bool TryRead(HttpResponseMessage response, out string accessToken, out string? refreshToken, out DateTimeOffset? expiresAt)
        {
            accessToken = First(response, NewAccessTokenHeader) ?? string.Empty;
            refreshToken = First(response, NewRefreshTokenHeader);
            expiresAt = long.TryParse(First(response, NewExpiresAtHeader), NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds)
                ? DateTimeOffset.FromUnixTimeSeconds(seconds)
                : null;
            return accessToken.Length > 0;
        }

        private static string? First(HttpResponseMessage response, string name)
            => response.Headers.TryGetValues(name, out var values) ? values.FirstOrDefault() : null;
    }
}
