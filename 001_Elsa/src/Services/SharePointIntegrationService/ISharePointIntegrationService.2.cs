using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Web;
using Elsa.Services.HttpClientHolderService;
using Elsa.Services.RegularExpressionsService;
using Elsa.Services.SharePointSettingService;
using Elsa.Services.GoogleIntegrationService;
using Newtonsoft.Json;
using Elsa.Services.GoogleIntegrationSettingServiceStorage;
using Elsa.Services.SharePointSettingServiceStorage;
using Microsoft.Web.WebView2.WinForms;
using Elsa.Services.SharePointIntegrationService;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Threading;

namespace Elsa.Services.SharePointIntegrationService;

/// <summary>
/// Interface for a service that provides integration with SharePoint.
/// </summary>
public interface ISharePointIntegrationService : IDisposable
{
    /// <summary>
    /// The token response is nullable, so a caller must check it before use. The same holds for
    /// every list, entry and byte-array result in this interface, while delete, checkout and
    /// checkin report through a bool instead. Every member takes an optional cancellation token
    /// that defaults to none, so a caller that passes nothing cannot stop the call once it has
    /// started.
    /// </summary>
    Task<SharePointAccessTokenResponse?> GetAccessTokenAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the same nullable response type as GetAccessTokenAsync, so code that takes a token
    /// from either method needs the same null check. It also has the same optional cancellation
    /// token, defaulting to none.
    /// </summary>
    Task<SharePointAccessTokenResponse?> LoginAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// SignOut is synchronous, returns nothing and takes no cancellation token, so a caller gets no
    /// success signal and cannot abort it. It is separate from Dispose, which the interface
    /// inherits through IDisposable, so calling SignOut does not relieve the owner of the duty to
    /// dispose the service.
    /// </summary>
    void SignOut();

    /// <summary>
    /// Gets the list of SharePoint sites.
    /// </summary>
    /// <param name="query">Search query.</param>
    /// <param name="top">Maximum number of sites to return.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of SharePoint sites.</returns>
    Task<List<SharePointSiteEntry>?> GetSiteListAsync(string? query, int? top, CancellationToken cancellationToken = default);

    /// <summary>
    /// Resolves a SharePoint site by its hostname and server-relative path.
    /// </summary>
    /// <param name="hostname">SharePoint hostname (e.g. "example.sharepoint.com")</param>
    /// <param name="path">Server-relative path (e.g. "/sites/finance")</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The resolved SharePoint site entry.</returns>
    Task<SharePointSiteEntry?> GetSiteByPathAsync(string hostname, string path, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the list of items (files and folders) at the root of the SharePoint site's default drive.
    /// </summary>
    /// <param name="siteId">SharePoint site ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of item entries at the root of the site's drive.</returns>
    Task<List<SharePointItemEntry>?> GetRootItemsAsync(string siteId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the child items (files and folders) of a folder.
    /// </summary>
    Task<List<SharePointItemEntry>?> GetFolderItemsAsync(string siteId, string folderId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Downloads a file's content from SharePoint.
    /// </summary>
    Task<byte[]?> DownloadFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Uploads a file (create or replace) to SharePoint.
    /// </summary>
    Task<SharePointItemEntry?> UploadFileAsync(string siteId, string parentId, string fileName, byte[] content, SharePointConflictBehavior conflictBehavior, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new version from the given byte array.
    /// </summary>
    Task<SharePointItemEntry?> UploadFileVersionAsync(string siteId, string fileId, byte[] content, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches for items within a SharePoint site.
    /// </summary>
    Task<SharePointSearchResponse?> SearchItemsAsync(string siteId, string query, int? top, string? skipToken, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the list of versions for the specified SharePoint file.
    /// </summary>
    Task<List<SharePointFileVersionEntry>?> GetFileVersionsAsync(string siteId, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a file in SharePoint.
    /// </summary>
    Task<bool> DeleteFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a folder in SharePoint.
    /// </summary>
    /// <param name="recursive">If true, the folder is forcibly deleted even if it has child items.</param>
    Task<bool> DeleteFolderAsync(string siteId, string folderId, bool recursive, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the properties (filename or parent ID) of a file in SharePoint.
    /// </summary>
    Task<SharePointItemEntry?> UpdateFileAsync(string siteId, string fileId, string? newName, string? newParentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the properties (folder name or parent ID) of a folder in SharePoint.
    /// </summary>
    Task<SharePointItemEntry?> UpdateFolderAsync(string siteId, string folderId, string? newName, string? newParentId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new folder in the specified parent destination in SharePoint.
    /// </summary>
    Task<SharePointItemEntry?> CreateFolderAsync(string siteId, string parentId, string name, SharePointConflictBehavior conflictBehavior, CancellationToken cancellationToken = default);

    /// <summary>
    /// Downloads the content of a specific file version from SharePoint.
    /// </summary>
    Task<byte[]?> DownloadFileVersionAsync(string siteId, string fileId, string versionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the profile information of the current user from SharePoint.
    /// </summary>
    Task<SharePointUserEntry?> GetCurrentUserAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs a checkout on a SharePoint file.
    /// </summary>
    Task<bool> CheckoutFileAsync(string siteId, string fileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs a checkin on a SharePoint file.
    /// </summary>
    Task<bool> CheckinFileAsync(string siteId, string fileId, string? comment, SharePointCheckInAs? checkInAs, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new sharing link for the specified SharePoint file.
    /// </summary>
    Task<SharePointSharingLink?> CreateSharingLinkAsync(string siteId, string fileId, SharePointSharingLinkAccess access, bool? allowDownload, DateTimeOffset? expirationDateTime, string? password, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the specified permission (the sharing link) from the SharePoint file.
    /// </summary>
    Task<bool> DeleteSharingLinkAsync(string siteId, string fileId, string permissionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches for items across the organization using advanced, multi-scope filtering.
    /// </summary>
    Task<SharePointAdvancedSearchResponse?> SearchItemsAdvancedAsync(SharePointAdvancedSearchQuery query, CancellationToken cancellationToken = default);
}
