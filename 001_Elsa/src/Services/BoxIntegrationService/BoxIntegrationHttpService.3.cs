/*
 * Declares Newtonsoft.Json models for Box file, version, folder, user, lock and shared-link
 * payloads, builds key/value form fields, and creates a transfer folder. The form builder is lazy.
 * It yields the prefixed identifier, then the refresh token and expiry from _tokenManager when
 * present, then client credentials from _integrationConfig. Folder creation first checks its
 * inputs and then the token via HasValidTokenAsync. It posts a JSON body through _httpServices and
 * hands the response to ProcessApiResponseAsync, and each failure path returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Services.BoxIntegrationService
{
    public partial class BoxIntegrationHttpService : IBoxIntegrationService, IDisposable
    {
        private partial class BoxFileData
        {
            /// <summary>
            /// Each property maps a snake_case JSON key through JsonProperty and is nullable, so an
            /// absent key leaves it null after deserialization.
            /// </summary>
            [JsonProperty("sha1")]
            public string? Sha1 { get => hem; set => hem = value; }

            [JsonProperty("file_version")]
            public BoxFileVersionData? FileVersion { get => heo; set => heo = value; }

            [JsonProperty("modified_at")]
            public string? ModifiedAt { get => hep; set => hep = value; }

            [JsonProperty("modified_by")]
            public BoxUserData? ModifiedBy { get => heq; set => heq = value; }

            [JsonProperty("parent")]
            public BoxFolderData? Parent { get => her; set => her = value; }

            [JsonProperty("lock")]
            public BoxLockData? Lock { get => hes; set => hes = value; }

            [JsonProperty("shared_link")]
            public BoxSharedLinkData? SharedLink { get => het; set => het = value; }

            private string hei = string.Empty;

            private string hej = string.Empty;

            private string hek = string.Empty;
        }

        private class BoxFileVersionData
        {
            /// <summary>
            /// Id defaults to an empty string rather than null when the key is absent.
            /// </summary>
            [JsonProperty("id")]
            public string Id { get; set; } = string.Empty;

            [JsonProperty("sha1")]
            public string? Sha1 { get; set; }
        }

        private class BoxFolderData
        {
            [JsonProperty("id")]
            public string Id { get; set; } = string.Empty;
        }

        private class BoxUserData
        {
            [JsonProperty("id")]
            public string Id { get; set; } = string.Empty;

            [JsonProperty("name")]
            public string? Name { get; set; }

            [JsonProperty("login")]
            public string? Login { get; set; }
        }

        /// <summary>
        /// IsDownloadPrevented is a plain bool, so an absent key reads as false; the timestamps
        /// stay raw strings and are not parsed here.
        /// </summary>
        private class BoxLockData
        {
            [JsonProperty("created_by")]
            public BoxUserData? CreatedBy { get; set; }

            [JsonProperty("created_at")]
            public string? CreatedAt { get; set; }

            [JsonProperty("expired_at")]
            public string? ExpiredAt { get; set; }

            [JsonProperty("is_download_prevented")]
            public bool IsDownloadPrevented { get; set; }
        }

        private class BoxSharedLinkData
        {
            [JsonProperty("url")]
            public string Url { get; set; } = string.Empty;

            [JsonProperty("access")]
            public string? Access { get; set; }

            [JsonProperty("download_url")]
            public string? DownloadUrl { get; set; }

            [JsonProperty("unshared_at")]
            public string? UnsharedAt { get; set; }

            /// <summary>
            /// Permissions is a nested object and stays null when the JSON has no permissions key.
            /// </summary>
            [JsonProperty("permissions")]
            public BoxSharedLinkPermissionsData? Permissions { get; set; }
        }

        private class BoxSharedLinkPermissionsData
        {
            /// <summary>
            /// A nullable bool tells an absent can_download apart from an explicit false.
            /// </summary>
            [JsonProperty("can_download")]
            public bool? CanDownload { get; set; }
        }

        /// <summary>
        /// Same shape as BoxUserData, plus avatar_url.
        /// </summary>
        private class BoxUserInfoData
        {
            [JsonProperty("id")]
            public string Id { get; set; } = string.Empty;

            [JsonProperty("name")]
            public string? Name { get; set; }

            [JsonProperty("login")]
            public string? Login { get; set; }

            [JsonProperty("avatar_url")]
            public string? AvatarUrl { get; set; }
        }


        /// <summary>
        /// Lazily yields fields in a fixed order: identifier, optional refresh token, optional
        /// expiry, then client credentials. Nothing is read from _tokenManager until the sequence
        /// is enumerated, so the values reflect the state at that moment, and enumerating twice
        /// reads them twice.
        /// </summary>
        private IEnumerable<(string, string)> GetFormEncodedContentData(string identifier)
        {
            yield return (BoxIntegrationConstants.IdentifierKey, BoxIntegrationConstants.IdentifierPrefix + identifier);

            var refreshToken = _tokenManager.GetRefreshToken();
            if (!string.IsNullOrEmpty(refreshToken))
            {
                yield return (BoxIntegrationConstants.RefreshTokenKey, refreshToken);
            }

            var expiresAt = _tokenManager.GetExpiresAt();
            if (expiresAt.HasValue)
            {
                // Expiry is sent as Unix seconds with the invariant culture so the digits are
                // never localized; for example 1970-01-01T00:01:40Z becomes "100".
                yield return (BoxIntegrationConstants.TokenExpirationKey, expiresAt.Value.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture));
            }

            // Credentials come last and may add zero fields.
            foreach (var item in GetFormRequestRefreshToken())
            {
                yield return item;
            }
        }

        private IEnumerable<(string, string)> GetFormRequestRefreshToken()
        {
            var clientId = _integrationConfig.GetClientId();
            var secretKey = _integrationConfig.GetClientSecret();

            // The pair is all or nothing: if either value is null or empty, neither is sent.
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(secretKey)) yield break;

            yield return (BoxIntegrationConstants.ClientIdKey, clientId);
            yield return (BoxIntegrationConstants.ClientSecretKey, secretKey);
        }

        public async Task<BoxFolderInfo?> CreateTransferFolderAsync(string partyId, string? partyName, string? parentFolderId, CancellationToken cancellationToken = default)
        {
            GetLogger()?.LogInformation(BoxIntegrationConstants.CreateFolderLogMsg, partyId, partyName);

            // The parent folder is checked first, so a missing parent is reported even when the
            // party data is also missing.
            if (string.IsNullOrEmpty(parentFolderId))
            {
                GetLogger()?.LogWarning(BoxIntegrationConstants.RootFolderNotConfiguredMsg);
                return null;
            }

            // partyName is nullable in the signature but must still be non-empty here.
            if (string.IsNullOrEmpty(partyId) || string.IsNullOrEmpty(partyName))
            {
                GetLogger()?.LogWarning(BoxIntegrationConstants.EmptyPartyNameNotPermittedMsg);
                return null;
            }

            // The token is checked only after the inputs pass, so bad input never triggers a token
            // check. A false result returns null without logging in this method.
            var hasValidToken = await HasValidTokenAsync(BoxIntegrationConstants.CreateFolderTokenMsg, cancellationToken);
            if (!hasValidToken)
            {
                return null;
            }

            try
            {
                // Content and response are both disposed when the try block ends, after
                // ProcessApiResponseAsync has finished with the response.
                using var content = CreateJsonContent(new CreateFolderRequest { PartyId = partyId, PartyName = partyName });
                using var response = await _httpServices.CallAsync(BoxIntegrationConstants.CreateFolderUrl, content, HttpMethod.Post, GetUrl(parentFolderId), HttpCompletionOption.ResponseContentRead, cancellationToken);
                return await ProcessApiResponseAsync(response, BoxIntegrationConstants.CreateFolderTokenMsg);
            }
            catch (Exception ex)
            {
                // Any exception, including a cancellation raised through cancellationToken, is
                // logged and turned into null instead of propagating.
                GetLogger()?.LogError(ex, BoxIntegrationConstants.CreateFolderFailedMsg);
                return null;
            }
        }
    }
}
