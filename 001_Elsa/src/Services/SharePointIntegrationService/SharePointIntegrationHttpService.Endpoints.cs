namespace Elsa.Services.SharePointIntegrationService
{
    public partial class SharePointIntegrationHttpService
    {
        /// <summary>
        /// The path is relative to the server base. LoginAsync posts {} here.
        /// </summary>
        private const string AccessTokenEndpoint = "/sharepoint/login";

        // The endpoints below take a POST with a camelCase JSON body (see .Dto.cs) and answer
        // camelCase JSON, except the downloads, which answer the file's bytes.
        private const string SiteListEndpoint = "/sharepoint/sites";
        private const string SiteByPathEndpoint = "/sharepoint/sites/by-path";
        private const string RootItemsEndpoint = "/sharepoint/items/root";
        private const string FolderItemsEndpoint = "/sharepoint/items/children";
        private const string SearchFilesEndpoint = "/sharepoint/files/search";
        private const string AdvancedSearchEndpoint = "/sharepoint/search/advanced";
        private const string DownloadFileEndpoint = "/sharepoint/files/download";
        private const string ListVersionsEndpoint = "/sharepoint/files/versions";
        private const string DownloadVersionEndpoint = "/sharepoint/files/versions/download";
        private const string DeleteFileEndpoint = "/sharepoint/files/delete";
        private const string UpdateFileEndpoint = "/sharepoint/files/update";
        private const string CheckoutFileEndpoint = "/sharepoint/files/checkout";
        private const string CheckinFileEndpoint = "/sharepoint/files/checkin";
        private const string CreateFolderEndpoint = "/sharepoint/folders/create";
        private const string DeleteFolderEndpoint = "/sharepoint/folders/delete";
        private const string UpdateFolderEndpoint = "/sharepoint/folders/update";
        private const string CreateSharingLinkEndpoint = "/sharepoint/sharing-links/create";
        private const string DeleteSharingLinkEndpoint = "/sharepoint/sharing-links/delete";
        private const string GraphMeEndpoint = "/sharepoint/me";

        /// <summary>
        /// The uploads carry the file's bytes as the body and name their target in the path:
        /// UploadFileEndpoint + "/sites/{siteId}/drive-items/{parentId}/children/{fileName}/content?conflictBehavior={fail|replace|rename}"
        /// and UploadFileVersionEndpoint + "/sites/{siteId}/drive-items/{fileId}". Both answer the
        /// item.
        /// </summary>
        private const string UploadFileEndpoint = "/sharepoint/upload";
        private const string UploadFileVersionEndpoint = "/sharepoint/upload-version";
        private const string SiteOperationPrefix = "/sites/";
        private const string ChildrenSegment = "/drive-items/";
        private const string ItemNameSuffix = "/children/";
        private const string ContentSegment = "/content?conflictBehavior=";

        /// <summary>
        /// The status the delete, check-out/in and sharing-link endpoints answer on success.
        /// </summary>
        private const string StatusSuccess = "SUCCESS";
    }
}
