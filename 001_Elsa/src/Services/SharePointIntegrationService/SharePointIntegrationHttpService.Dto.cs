/*
 * Private request and response shapes for the SharePoint HTTP service, grouped by operation.
 * Request classes are serialized with the shared camelCase settings, which drop null properties,
 * so a nullable field left null never reaches the server. Fields that default to an empty string,
 * or are plain bool or number types, are always sent. Response classes receive the server's JSON
 * and are then mapped to the public records by the service's static converters. The few
 * JsonProperty names are all-lowercase snake_case keys, which camelCasing leaves unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elsa.Services.SharePointIntegrationService
{
    public partial class SharePointIntegrationHttpService
    {
        /// <summary>
        /// Token reply read only by LoginAsync; its keys use snake_case, unlike the camelCase
        /// bodies of the other endpoints.
        /// </summary>
        private class SharePointAccessTokenResponseDto
        {
            [JsonProperty("access_token")]
            public string? AccessToken { get; set; }

            [JsonProperty("refresh_token")]
            public string? RefreshToken { get; set; }

            /// <summary>
            /// ExpiresIn is a non-nullable long, so if the key is missing it deserializes to 0 and
            /// LoginAsync records an expiry equal to the current time.
            /// </summary>
            [JsonProperty("expires_in")]
            public long ExpiresIn { get; set; }

            [JsonProperty("scope")]
            public string? Scope { get; set; }

            [JsonProperty("token_type")]
            public string? TokenType { get; set; }
        }

        /// <summary>
        /// With both Search and Top null, this serializes to an empty object {}, because null
        /// values are dropped.
        /// </summary>
        private class SiteListQuery
        {
            public string? Search { get; set; }

            public int? Top { get; set; }
        }

        /// <summary>
        /// Hostname and Path are always sent, even when empty, because they default to an empty
        /// string rather than null.
        /// </summary>
        private class SiteByPathQuery
        {
            public string Hostname { get; set; } = string.Empty;

            public string Path { get; set; } = string.Empty;
        }

        private class RootItemsQuery
        {
            public string SiteId { get; set; } = string.Empty;
        }

        /// <summary>
        /// Body for listing one folder's children; the SiteId and FolderId pair names the folder.
        /// </summary>
        private class ItemsQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FolderId { get; set; } = string.Empty;
        }

        private class FileVersionsQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;
        }

        private class DeleteFileQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;
        }

        /// <summary>
        /// Recursive is a plain bool, so false is still written into the body; only null values are
        /// dropped.
        /// </summary>
        private class DeleteFolderQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FolderId { get; set; } = string.Empty;

            public bool Recursive { get; set; }
        }

        /// <summary>
        /// At least one of NewName or NewParentId is non-null here, because UpdateFileAsync throws
        /// before building this when both are null; whichever one is null is left out of the JSON.
        /// </summary>
        private class UpdateFileQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;

            public string? NewName { get; set; }

            public string? NewParentId { get; set; }
        }

        private class UpdateFolderQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FolderId { get; set; } = string.Empty;

            public string? NewName { get; set; }

            public string? NewParentId { get; set; }
        }

        private class CreateFolderQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string ParentId { get; set; } = string.Empty;

            public string Name { get; set; } = string.Empty;

            /// <summary>
            /// The "fail" default only applies if ConflictBehavior is never assigned;
            /// CreateFolderAsync always sets it from GetConflictBehaviorQueryValue.
            /// </summary>
            public string ConflictBehavior { get; set; } = "fail";
        }

        private class DownloadVersionQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;

            public string VersionId { get; set; } = string.Empty;
        }

        /// <summary>
        /// Has no properties, so GetCurrentUserAsync posts {} as the body.
        /// </summary>
        private class EmptyQuery
        {
        }

        private class CheckoutQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;
        }

        private class CheckinQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;

            public string? Comment { get; set; }

            /// <summary>
            /// Holds "minor" or "major" from ToWireCheckInAs, or null, in which case the field is
            /// omitted.
            /// </summary>
            public string? CheckInAs { get; set; }
        }

        private class CreateSharingLinkQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;

            /// <summary>
            /// CreateSharingLinkAsync overwrites this default with the value from
            /// GetSharingLinkAccessQueryValue, which is one of "view", "org" or "edit".
            /// </summary>
            public string Access { get; set; } = "view";

            public bool? AllowDownload { get; set; }

            public string? Password { get; set; }

            /// <summary>
            /// Round-trip ("O") text of the expiry, which keeps the offset and fractional seconds;
            /// it is null and omitted when no expiry is given.
            /// </summary>
            public string? ExpirationDateTime { get; set; }
        }

        private class DeleteSharingLinkQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;

            public string PermissionId { get; set; } = string.Empty;
        }

        /// <summary>
        /// Built by SearchItemsAdvancedAsync; PageSize takes the query's Size, and Query takes its
        /// Keyword.
        /// </summary>
        private class AdvancedSearchQueryDto
        {
            public string? Query { get; set; }

            public List<string>? FileExtensions { get; set; }

            public RangeFilterDto? Size { get; set; }

            public DateRangeFilterDto? CreatedAt { get; set; }

            public DateRangeFilterDto? UpdatedAt { get; set; }

            public List<string>? SiteIds { get; set; }

            public SortDto? Sort { get; set; }

            public int? From { get; set; }

            public int? PageSize { get; set; }
        }

        private class RangeFilterDto
        {
            public long? Min { get; set; }

            public long? Max { get; set; }
        }

        /// <summary>
        /// Each bound is an "O"-format string or null, so a range with only From sends only "from".
        /// </summary>
        private class DateRangeFilterDto
        {
            public string? From { get; set; }

            public string? To { get; set; }
        }

        private class SortDto
        {
            /// <summary>
            /// SearchItemsAdvancedAsync copies a nullable Property into this field; a null copied
            /// in is dropped from the JSON like any other null.
            /// </summary>
            public string Property { get; set; } = string.Empty;

            // true 이면 내림차순
            public bool Desc { get; set; }
        }

        /// <summary>
        /// Total is a non-nullable long, so it reads 0 when the key is absent; NextFrom is passed
        /// through to the caller unchanged.
        /// </summary>
        private class AdvancedSearchResponseDto
        {
            public List<SharePointItemDto>? Value { get; set; }

            public long Total { get; set; }

            public int? NextFrom { get; set; }
        }

        /// <summary>
        /// Id becomes the PermissionId of the public link record, which is the value
        /// DeleteSharingLinkAsync takes.
        /// </summary>
        private class SharingLinkResponseDto
        {
            public string? Id { get; set; }

            public WebLinkDto? Link { get; set; }

            public string? ExpirationDateTime { get; set; }

            public bool? HasPassword { get; set; }
        }

        private class WebLinkDto
        {
            public string? WebUrl { get; set; }

            [JsonProperty("type")]
            public string? Type { get; set; }

            public string? Scope { get; set; }

            public bool? PreventsDownload { get; set; }
        }

        /// <summary>
        /// The profile arrives nested under a "user" key; if that key is missing,
        /// GetCurrentUserAsync returns null.
        /// </summary>
        private class GraphUserResponseDto
        {
            public GraphUserDto? User { get; set; }
        }

        private class GraphUserDto
        {
            public string? Id { get; set; }

            public string? DisplayName { get; set; }

            public string? Mail { get; set; }

            public string? UserPrincipalName { get; set; }
        }

        /// <summary>
        /// Status is compared ordinally with "SUCCESS", so a reply in a different letter case, or
        /// one with no status, counts as failure.
        /// </summary>
        private class StatusResponseDto
        {
            public string? Status { get; set; }
        }

        /// <summary>
        /// SkipToken is null for the first page and is then omitted; later pages send the token
        /// that came back in the previous reply.
        /// </summary>
        private class SearchFilesQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string Query { get; set; } = string.Empty;

            public int? Top { get; set; }

            public string? SkipToken { get; set; }
        }

        private class FileIdQuery
        {
            public string SiteId { get; set; } = string.Empty;

            public string FileId { get; set; } = string.Empty;
        }

        private class SitesResponse
        {
            public List<SharePointSiteDto>? Sites { get; set; }
        }

        private class SharePointSiteDto
        {
            public string? Id { get; set; }

            public string? Name { get; set; }

            public string? DisplayName { get; set; }

            public string? WebUrl { get; set; }

            public string? Description { get; set; }
        }

        /// <summary>
        /// Shared by the root, children and search listings; only SearchItemsAsync reads Paging,
        /// while the other two read Value alone.
        /// </summary>
        private class SharePointItemsPagedResponse
        {
            public PagingDto? Paging { get; set; }

            public List<SharePointItemDto>? Value { get; set; }
        }

        private class PagingDto
        {
            /// <summary>
            /// Paging nests as paging.next_link.skip_token, and that innermost string becomes
            /// NextSkipToken.
            /// </summary>
            [JsonProperty("next_link")]
            public NextLinkDto? NextLink { get; set; }
        }

        private class NextLinkDto
        {
            [JsonProperty("skip_token")]
            public string? SkipToken { get; set; }
        }

        /// <summary>
        /// Item shape shared by listings, search results, uploads, updates and folder creation;
        /// dates stay strings here and are parsed during mapping.
        /// </summary>
        private class SharePointItemDto
        {
            public string? Id { get; set; }

            public string? Name { get; set; }

            public long? Size { get; set; }

            public string? WebUrl { get; set; }

            public string? CreatedDateTime { get; set; }

            public string? LastModifiedDateTime { get; set; }

            public FileFacetDto? File { get; set; }

            /// <summary>
            /// The mere presence of this facet marks the item as a folder; ChildCount is not
            /// carried into the public record.
            /// </summary>
            public FolderFacetDto? Folder { get; set; }

            public DriveItemRefDto? ParentReference { get; set; }
        }

        private class FileFacetDto
        {
            public string? MimeType { get; set; }
        }

        private class FolderFacetDto
        {
            public int? ChildCount { get; set; }
        }

        private class DriveItemRefDto
        {
            public string? Id { get; set; }
        }

        private class VersionListDto
        {
            public List<FileVersionDto>? Value { get; set; }
        }

        private class FileVersionDto
        {
            public string? Id { get; set; }

            public long? Size { get; set; }

            public string? LastModifiedDateTime { get; set; }

            /// <summary>
            /// Only LastModifiedBy.User.DisplayName is copied into the public version entry.
            /// </summary>
            public LastModifiedByDto? LastModifiedBy { get; set; }
        }

        private class LastModifiedByDto
        {
            public LastModifiedUserDto? User { get; set; }
        }

        private class LastModifiedUserDto
        {
            public string? DisplayName { get; set; }

            public string? Email { get; set; }
        }
    }
}
