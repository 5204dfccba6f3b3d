/*
 * Public records and enums that callers of the SharePoint interface pass in and receive back. The
 * HTTP service fills these from its private DTOs and replaces absent strings with empty strings
 * and absent sizes with 0. Enum values are translated into lowercase request words before sending.
 * Dates arrive parsed at offset zero, or as null when missing or unreadable.
 */
using System;
using System.Collections.Generic;

namespace Elsa.Services.SharePointIntegrationService
{
    /// <summary>SharePoint 보조 액세스 토큰 발급 레코드.</summary>
    public record SharePointAccessTokenResponse(
        string AccessToken,
        string? RefreshToken,
        long ExpiresIn,
        string? Scope,
        string TokenType);

    /// <summary>
    /// Name, DisplayName and WebUrl are never null when mapped from a reply; a missing value
    /// becomes an empty string.
    /// </summary>
    public record SharePointSiteEntry
    {
        public string Id { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty;
        public string DisplayName { get; init; } = string.Empty;
        public string WebUrl { get; init; } = string.Empty;
        public string? Description { get; init; }
    }

    /// <summary>
    /// Built from a single item DTO; a missing id or name becomes an empty string.
    /// </summary>
    public record SharePointItemEntry
    {
        public string Id { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty;
        /// <summary>
        /// Size is 0 whenever the reply has no size, so 0 does not prove the file is empty.
        /// </summary>
        public long Size { get; init; }
        public string? WebUrl { get; init; }
        /// <summary>
        /// True when the reply carries a folder facet, whatever other fields are present.
        /// </summary>
        public bool IsFolder { get; init; }
        public string? MimeType { get; init; }
        /// <summary>
        /// Both timestamps are at offset zero after parsing, or null when the text is missing or
        /// unreadable.
        /// </summary>
        public DateTimeOffset? CreatedDateTime { get; init; }
        public DateTimeOffset? LastModifiedDateTime { get; init; }
        public string? ParentId { get; init; }
    }

    /// <summary>
    /// Sent as "fail", "replace" or "rename", either in the upload path or in the folder-creation
    /// body.
    /// </summary>
    public enum SharePointConflictBehavior
    {
        Fail,
        Replace,
        Rename
    }

    /// <summary>체크인 시 버전 증가 방식.</summary>
    public enum SharePointCheckInAs
    {
        /// <summary>
        /// Major is the enum's default value and is sent as "major"; only Minor sends "minor".
        /// </summary>
        Major,
        Minor
    }

    public record SharePointFileVersionEntry
    {
        public string Id { get; init; } = string.Empty;
        public long Size { get; init; }
        public DateTimeOffset? LastModifiedDateTime { get; init; }
        public string? LastModifiedBy { get; init; }
    }

    public record SharePointSearchResponse
    {
        public List<SharePointItemEntry> Value { get; init; } = new();
        /// <summary>
        /// Pass this value back as skipToken to get the next page; null means the reply had no next
        /// link.
        /// </summary>
        public string? NextSkipToken { get; init; }
    }

    /// <summary>
    /// 고급 검색 요청 조건.
    /// null 인 필드는 조건에서 생략됩니다.
    /// </summary>
    public record SharePointAdvancedSearchQuery
    {
        /// <summary>검색어.</summary>
        public string? Keyword { get; init; }
        /// <summary>확장자 OR 목록.</summary>
        public List<string>? FileExtensions { get; init; }
        /// <summary>파일 크기(바이트) 범위.</summary>
        public SharePointRangeFilter? SizeRange { get; init; }
        /// <summary>생성 시각 범위.</summary>
        public SharePointDateTimeRange? CreatedAtRange { get; init; }
        /// <summary>수정 시각 범위.</summary>
        public SharePointDateTimeRange? UpdatedAtRange { get; init; }
        /// <summary>사이트 ID.</summary>
        public List<string>? SiteIds { get; init; }
        /// <summary>정렬.</summary>
        public SharePointSortSpec? Sort { get; init; }
        /// <summary>페이지 오프셋.</summary>
        public int? From { get; init; }
        /// <summary>한 페이지 크기.</summary>
        public int? Size { get; init; }
    }

    /// <summary>
    /// Byte bounds; each null bound is omitted from the request.
    /// </summary>
    public record SharePointRangeFilter
    {
        public long? Min { get; init; }
        public long? Max { get; init; }
    }

    public record SharePointDateTimeRange
    {
        public DateTimeOffset? From { get; init; }
        public DateTimeOffset? To { get; init; }
    }

    public record SharePointSortSpec
    {
        /// <summary>
        /// A null Property is carried into the sort body and dropped there by the null-omitting
        /// serializer.
        /// </summary>
        public string? Property { get; init; }
        /// <summary>true 이면 내림차순.</summary>
        public bool IsDescending { get; init; }
    }

    /// <summary>고급 검색 응답.</summary>
    public record SharePointAdvancedSearchResponse
    {
        public List<SharePointItemEntry> Value { get; init; } = new();
        public long Total { get; init; }
        /// <summary>
        /// Passed through from the server unchanged; the caller sends it back as From to request
        /// the next page.
        /// </summary>
        public int? NextFrom { get; init; }
    }

    /// <summary>
    /// Sent as "view", "org" and "edit" respectively.
    /// </summary>
    public enum SharePointSharingLinkAccess
    {
        Open,
        Company,
        Collaborators
    }

    public record SharePointSharingLink
    {
        /// <summary>
        /// The mapping fills this with an empty string when the reply has no id.
        /// </summary>
        public string? PermissionId { get; init; }
        public string WebUrl { get; init; } = string.Empty;
        public string? Type { get; init; }
        public string? Scope { get; init; }
        public DateTimeOffset? ExpirationDateTime { get; init; }
        public bool? HasPassword { get; init; }
    }

    /// <summary>Graph 사용자 프로필 항목.</summary>
    public record SharePointUserEntry
    {
        public string Id { get; init; } = string.Empty;
        public string? DisplayName { get; init; }
        public string? Mail { get; init; }
        public string? UserPrincipalName { get; init; }
    }
}
