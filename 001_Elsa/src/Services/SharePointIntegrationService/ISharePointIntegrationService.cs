using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.SharePointIntegrationService
{
    /// <summary>SharePoint API 연결.</summary>
    public interface ISharePointIntegrationService
    {
        /// <summary>보안 토큰을 발급합니다.</summary>
        Task<SharePointAccessTokenResponse?> LoginAsync(CancellationToken cancellationToken = default);

        /// <summary>보안 토큰을 삭제합니다.</summary>
        void SignOut();

        /// <summary>사이트 목록을 가져옵니다.</summary>
        Task<List<SharePointSiteEntry>?> GetSiteListAsync(string? query, int? top, CancellationToken cancellationToken = default);

        /// <summary>활성 계정에 보관된 액세스 토큰을 확인합니다.</summary>
        Task<SharePointAccessTokenResponse?> GetAccessTokenAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// hostname 과 서버 상대 경로로 특정 사이트 객체를 가져옵니다.
        /// </summary>
        Task<SharePointSiteEntry?> GetSiteByPathAsync(string hostname, string path, CancellationToken cancellationToken = default);

        /// <summary>사이트의 루트 항목 목록을 가져옵니다.</summary>
        Task<List<SharePointItemEntry>?> GetRootItemsAsync(string siteId, CancellationToken cancellationToken = default);

        /// <summary>폴더 내 항목 목록을 가져옵니다.</summary>
        Task<List<SharePointItemEntry>?> GetFolderItemsAsync(string siteId, string folderId, CancellationToken cancellationToken = default);

        /// <summary>파일 컨텐츠를 바이너리로 다운로드합니다.</summary>
        Task<byte[]?> DownloadFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default);

        /// <summary>파일을 지정된 부모 폴더에 업로드합니다.</summary>
        Task<SharePointItemEntry?> UploadFileAsync(string siteId, string parentId, string fileName, byte[] content, SharePointConflictBehavior conflictBehavior, CancellationToken cancellationToken = default);

        /// <summary>파일 바이너리 내용을 새 버전으로 업데이트합니다.</summary>
        Task<SharePointItemEntry?> UploadFileVersionAsync(string siteId, string fileId, byte[] content, CancellationToken cancellationToken = default);

        /// <summary>
        /// 파일 또는 폴더를 검색합니다.<br />
        /// <paramref name="skipToken"/> 이 null 이면 첫 페이지를 요청하고, 값이 있으면 서버가 돌려준 <see cref="SharePointSearchResponse.NextSkipToken"/> 으로 다음 페이지를 요청합니다.
        /// </summary>
        Task<SharePointSearchResponse?> SearchItemsAsync(string siteId, string query, int? top, string? skipToken, CancellationToken cancellationToken = default);

        /// <summary>파일 버전 내역을 가져옵니다.</summary>
        Task<List<SharePointFileVersionEntry>?> GetFileVersionsAsync(string siteId, string fileId, CancellationToken cancellationToken = default);

        /// <summary>파일을 삭제합니다.</summary>
        Task<bool> DeleteFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default);

        /// <summary>폴더를 삭제합니다.</summary>
        Task<bool> DeleteFolderAsync(string siteId, string folderId, bool recursive, CancellationToken cancellationToken = default);

        /// <summary>SharePoint 파일 이름을 변경하거나 다른 폴더로 이동합니다.</summary>
        Task<SharePointItemEntry?> UpdateFileAsync(string siteId, string fileId, string? newName, string? newParentId, CancellationToken cancellationToken = default);

        /// <summary>SharePoint 폴더 이름을 변경하거나 다른 폴더로 이동합니다.</summary>
        Task<SharePointItemEntry?> UpdateFolderAsync(string siteId, string folderId, string? newName, string? newParentId, CancellationToken cancellationToken = default);

        /// <summary>SharePoint 폴더를 생성합니다.</summary>
        Task<SharePointItemEntry?> CreateFolderAsync(string siteId, string parentId, string name, SharePointConflictBehavior conflictBehavior, CancellationToken cancellationToken = default);

        /// <summary>특정 버전의 파일 컨텐츠를 다운로드합니다.</summary>
        Task<byte[]?> DownloadFileVersionAsync(string siteId, string fileId, string versionId, CancellationToken cancellationToken = default);

        /// <summary>현재 인증된 사용자 정보를 가져옵니다.</summary>
        Task<SharePointUserEntry?> GetCurrentUserAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 파일을 체크아웃합니다. 서버가 성공 상태를 돌려준 경우에만 true 를 반환합니다.
        /// </summary>
        Task<bool> CheckoutFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default);

        /// <summary>
        /// 파일을 체크인합니다. 서버가 성공 상태를 돌려준 경우에만 true 를 반환합니다.
        /// </summary>
        /// <param name="checkInAs">버전 증가 방식. null 이면 서버 기본값을 따릅니다.</param>
        Task<bool> CheckinFileAsync(string siteId, string fileId, string? comment, SharePointCheckInAs? checkInAs, CancellationToken cancellationToken = default);

        /// <summary>SharePoint/Graph 파일 드라이브 항목에 대한 공유 링크를 생성합니다.</summary>
        Task<SharePointSharingLink?> CreateSharingLinkAsync(
            string siteId,
            string fileId,
            SharePointSharingLinkAccess access,
            bool? allowDownload,
            DateTimeOffset? expirationDateTime,
            string? password,
            CancellationToken cancellationToken = default);

        /// <summary>생성된 공유 링크를 삭제합니다.</summary>
        Task<bool> DeleteSharingLinkAsync(string siteId, string fileId, string permissionId, CancellationToken cancellationToken = default);

        /// <summary>
        /// 고급 검색.<br />
        /// <see cref="SharePointAdvancedSearchQuery"/> 의 조건을 사용합니다.
        /// </summary>
        Task<SharePointAdvancedSearchResponse?> SearchItemsAdvancedAsync(SharePointAdvancedSearchQuery query, CancellationToken cancellationToken = default);
    }
}
