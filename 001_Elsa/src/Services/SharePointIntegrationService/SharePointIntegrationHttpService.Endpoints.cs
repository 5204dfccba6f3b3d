namespace Elsa.Services.SharePointIntegrationService
{
    public partial class SharePointIntegrationHttpService
    {
        /// <summary>
        /// The path is relative to the server base. LoginAsync posts {} here.
        /// </summary>
        private const string AccessTokenEndpoint = "/sharepoint/login";
    }
}
