/*
 * Bridges a task-pane web page to a SharePoint integration service. The page posts JSON messages.
 * MessageReceived reads the message type and starts the matching command handler through the
 * static ExceptionCatcher. Each handler parses the same JSON again into a small request class,
 * checks the ids it needs, calls the service, and posts back either a completed message with the
 * result or an error. Every reply goes through SendBridgeMessage as a camelCase {type, data}
 * object with nulls omitted, posted to the UI thread with BeginInvoke. All service calls share one
 * CancellationTokenSource, which Dispose cancels. Downloads are written to a fresh temp folder and
 * opened with the shell; uploads send the active Word document.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.AppAdaptor;
using Elsa.Services.SharePointIntegrationService;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Elsa.Forms.SharePointForm
{
    /// <summary>
    /// The hosted web view, navigation and raw message sending come from TaskPaneWebViewForm; this
    /// class adds the SharePoint command set and the reply format.
    /// </summary>
    public class SharePointForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Static, so one instance is shared by every SharePointForm; initialization and every
        /// command started by RunWebMessageAsync run through it.
        /// </summary>
        private static readonly ExceptionCatcher ExceptionCatcher = new ExceptionCatcher();
        /// <summary>
        /// Used both to read the typed request classes and to write every reply. camelCase turns
        /// anonymous members such as Value or NextFrom into value and nextFrom, and null members
        /// are left out of the JSON entirely.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings = new()
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly FormSettings _settings;
        private readonly ISharePointIntegrationService _sharePointService;
        private readonly Elsa.UserId.UserId _userId;
        /// <summary>
        /// Passed to every service call, so disposing the form cancels any request still in flight.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Only stores its dependencies and starts navigation; the page is loaded asynchronously
        /// after the constructor returns.
        /// </summary>
        public SharePointForm(
            Elsa.UserId.UserId userId,
            ISharePointIntegrationService sharePointService,
            FormSettings settings,
            ExceptionCatcher exceptionCatcher)
            : base(exceptionCatcher)
        {
            _userId = userId;
            _sharePointService = sharePointService;
            _settings = settings;
            // Not awaited, because constructors cannot await; failures are handled inside
            // InitializeAsync through ExceptionCatcher.RunAsync.
            InitializeAsync();
        }

        /// <summary>
        /// Asks ElsaLogger for a new logger on each access instead of caching one in a field.
        /// </summary>
        private ILogger Logger => ElsaLogger.Instance.CreateLogger(nameof(SharePointForm));

        /// <summary>
        /// Cancels outstanding service calls before the form and its web view are torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // A second Dispose finds the source already disposed, and Cancel then throws
                    // ObjectDisposedException; the catch makes repeated disposal harmless.
                    cancellationTokenSource.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    /* NOTHING TO DO */
                }

                cancellationTokenSource.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void InitializeThis()
        {
            // Designer-style font scaling; 6 by 13 is the base font cell that the layout scales
            // from on other DPI or font settings.
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = nameof(SharePointForm);
            Text = BaseWebViewFormName;
        }

        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = false;
            // With null CreationProperties the web view uses its default environment settings.
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = nameof(baseWebView);
            baseWebView.TabIndex = 0;
            // Fill docking makes the web view cover the whole task pane and follow its size.
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        /// <summary>
        /// async void, so the constructor can start it without awaiting; the true and false flags
        /// go to ExceptionCatcher.RunAsync unchanged from the command path.
        /// </summary>
        private async void InitializeAsync()
        {
            await ExceptionCatcher.RunAsync(nameof(InitializeAsync), InitializeAsyncThis, true, false);
        }

        /// <summary>
        /// Entry point for every message from the page. Only the type is read here; each handler
        /// parses the full JSON again into its own request shape, so the page sends one envelope
        /// holding a type and a data object.
        /// </summary>
        public override void MessageReceived(string jsonString)
        {
            // Uses a separate UpperCaseContractResolver setting for the type envelope, not the
            // camelCase settings that the handlers use.
            var baseMessage = JsonConvert.DeserializeObject<BaseMessageType>(
                jsonString,
                new JsonSerializerSettings { ContractResolver = new UpperCaseContractResolver() });

            // Null JSON input, or JSON that deserializes to null, is ignored and gets no reply.
            if (baseMessage == null)
            {
                return;
            }

            // Handlers are started without waiting, so MessageReceived returns at once and several
            // commands can run at the same time.
            switch (baseMessage.Type)
            {
                case WebViewEvent.CloseEvent:
                    // Close and SignOut run synchronously on the calling thread; every other
                    // command goes through RunWebMessageAsync.
                    Close();
                    break;

                case WebViewEvent.GetLoginStatus:
                    RunWebMessageAsync(GetLoginStatusCommandAsync);
                    break;

                case WebViewEvent.Login:
                    RunWebMessageAsync(LoginCommandAsync);
                    break;

                case WebViewEvent.SignOut:
                    SignOutCommand();
                    break;

                case WebViewEvent.GetDocumentLibraryItems:
                    // The raw JSON string is captured in the lambda, so the handler can parse its
                    // own request type from the same message.
                    RunWebMessageAsync(() => GetDocumentLibraryItemsCommandAsync(jsonString));
                    break;

                case WebViewEvent.GetSiteList:
                    RunWebMessageAsync(() => GetSiteListCommandAsync(jsonString));
                    break;

                case WebViewEvent.GetFolderItems:
                    RunWebMessageAsync(() => GetFolderItemsCommandAsync(jsonString));
                    break;

                case WebViewEvent.DownloadFile:
                    RunWebMessageAsync(() => DownloadFileCommandAsync(jsonString));
                    break;

                case WebViewEvent.DeleteFile:
                    RunWebMessageAsync(() => DeleteFileCommandAsync(jsonString));
                    break;

                case WebViewEvent.DeleteFolder:
                    RunWebMessageAsync(() => DeleteFolderCommandAsync(jsonString));
                    break;

                case WebViewEvent.GetFileVersion:
                    RunWebMessageAsync(() => GetFileVersionsCommandAsync(jsonString));
                    break;

                case WebViewEvent.CreateFolder:
                    RunWebMessageAsync(() => CreateFolderCommandAsync(jsonString));
                    break;

                case WebViewEvent.UploadFile:
                    RunWebMessageAsync(() => UploadFileCommandAsync(jsonString));
                    break;

                case WebViewEvent.CreateSharingLink:
                    RunWebMessageAsync(() => CreateSharingLinkCommandAsync(jsonString));
                    break;

                case WebViewEvent.DeleteSharingLink:
                    RunWebMessageAsync(() => DeleteSharingLinkCommandAsync(jsonString));
                    break;

                case WebViewEvent.UpdateFolder:
                    RunWebMessageAsync(() => UpdateFolderCommandAsync(jsonString));
                    break;

                case WebViewEvent.UpdateFile:
                    RunWebMessageAsync(() => UpdateFileCommandAsync(jsonString));
                    break;

                case WebViewEvent.GetCurrentUser:
                    RunWebMessageAsync(GetCurrentUserCommandAsync);
                    break;

                case WebViewEvent.CheckoutFile:
                    RunWebMessageAsync(() => CheckoutFileCommandAsync(jsonString));
                    break;

                case WebViewEvent.CheckinFile:
                    RunWebMessageAsync(() => CheckinFileCommandAsync(jsonString));
                    break;

                case WebViewEvent.DownloadFileVersion:
                    RunWebMessageAsync(() => DownloadFileVersionCommandAsync(jsonString));
                    break;

                case WebViewEvent.SearchItemsAdvanced:
                    RunWebMessageAsync(() => SearchItemsAdvancedCommandAsync(jsonString));
                    break;

                // An unrecognised type is only logged at debug level; the page receives no error.
                default:
                {
                    Logger?.LogDebug("Unknown command in WebView event: {EventMessageType}", baseMessage.Type);
                    break;
                }
            }
        }

        /// <summary>
        /// The delegate's method name is given as the label for ExceptionCatcher; for method groups
        /// such as GetLoginStatusCommandAsync this is the handler's own name. The returned task is
        /// not awaited.
        /// </summary>
        private void RunWebMessageAsync(Func<Task> task) => ExceptionCatcher.RunAsync(task.Method.Name, task, true, false);

        /// <summary>
        /// Reports login state from whether the service can return an access token, without an
        /// interactive login.
        /// </summary>
        private async Task GetLoginStatusCommandAsync()
        {
            var response = await _sharePointService.GetAccessTokenAsync(cancellationTokenSource.Token).ConfigureAwait(false);
            // No token is reported as signed out, not as an error, so the page can show its login
            // screen.
            if (response == null)
            {
                SendStatus(EventMessageTypes.BridgeSignOutCompleted);
            }
            else
            {
                SendStatus(EventMessageTypes.BridgeLoginCompleted);
            }
        }

        private async Task LoginCommandAsync()
        {
            var response = await _sharePointService.LoginAsync(cancellationTokenSource.Token).ConfigureAwait(false);
            // A null response is taken to mean the login did not complete, and the page receives
            // BridgeLoginFailed.
            if (response == null)
            {
                SendError(EventMessageTypes.BridgeLoginFailed);
                return;
            }

            SendStatus(EventMessageTypes.BridgeLoginCompleted);
        }

        /// <summary>
        /// Synchronous: the signed-out status is sent right after the service's SignOut returns.
        /// </summary>
        private void SignOutCommand()
        {
            _sharePointService.SignOut();
            SendStatus(EventMessageTypes.BridgeSignOutCompleted);
        }

        /// <summary>
        /// Lists the root items of the site given by data.siteId. The reply echoes siteId so the
        /// page can tell which site the items belong to.
        /// </summary>
        private async Task GetDocumentLibraryItemsCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<SiteRequest>(jsonString, JsonSerializerSettings);
            var siteId = data?.Data?.SiteId;

            // A missing siteId ends the command without any reply to the page; most handlers below
            // follow the same silent-return rule for missing ids.
            if (string.IsNullOrEmpty(siteId))
            {
                return;
            }

            var items = await _sharePointService.GetRootItemsAsync(siteId, cancellationTokenSource.Token).ConfigureAwait(false);
            if (items == null)
            {
                SendError(EventMessageTypes.BridgeDocumentLibraryItemsRetrievalFailed);
                return;
            }

            // Sent as {siteId, items} inside the completed message envelope.
            SendBridgeMessage(EventMessageTypes.BridgeDocumentLibraryItemsRetrievalCompleted, new { siteId, items });
        }

        /// <summary>
        /// Lists the children of one folder. driveId and parentFolderId are both required and are
        /// echoed back with the items.
        /// </summary>
        private async Task GetFolderItemsCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<FolderItemsRequest>(
                jsonString,
                JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var parentFolderId = data?.Data?.ParentFolderId;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(parentFolderId))
            {
                return;
            }

            var items = await _sharePointService.GetFolderItemsAsync(driveId, parentFolderId, cancellationTokenSource.Token).ConfigureAwait(false);
            if (items == null)
            {
                SendError(EventMessageTypes.BridgeFolderItemsRetrievalFailed);
                return;
            }

            SendBridgeMessage(
                EventMessageTypes.BridgeFolderItemsRetrievalCompleted,
                new { driveId, parentFolderId, items });
        }

        /// <summary>
        /// Downloads a file, saves it to a new temp folder and opens it with its associated
        /// program. The reply carries the local path.
        /// </summary>
        private async Task DownloadFileCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<DriveItemRequest>(
                jsonString,
                JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var itemId = data?.Data?.ItemId;
            var fileName = data?.Data?.FileName;

            // fileName is optional here; GetDownloadFilePath falls back to "download" when it is
            // missing.
            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            var fileBytes = await _sharePointService.DownloadFileAsync(driveId, itemId, cancellationTokenSource.Token).ConfigureAwait(false);
            // Only null counts as failure; an empty byte array is written out as a zero-byte file.
            if (fileBytes == null)
            {
                SendError(EventMessageTypes.BridgeFileDownloadFailed);
                return;
            }

            try
            {
                // Gives a path such as Temp\<AppName>\<form name>\<32 hex digits>, because the "N"
                // format prints the Guid without hyphens. A new folder for each download means two
                // files with the same name never overwrite each other or a copy still open.
                var baseDir = Path.Combine(
                    Path.GetTempPath(),
                    AppAdaptor.AppName,
                    BaseWebViewFormName,
                    Guid.NewGuid().ToString("N"));
                _ = Directory.CreateDirectory(baseDir);

                // The page-supplied name is reduced to a bare file name inside baseDir before
                // anything is written.
                var fullPath = GetDownloadFilePath(baseDir, fileName);
                File.WriteAllBytes(fullPath, fileBytes);

                // UseShellExecute opens the file with whatever program is registered for its
                // extension, and the started process is not waited for. The completed message is
                // sent only after the open call succeeds.
                _ = Process.Start(new ProcessStartInfo(fullPath) { UseShellExecute = true });
                SendBridgeMessage(EventMessageTypes.BridgeFileDownloadCompleted, new { itemId, filePath = fullPath });
            }
            catch (Exception innerEx)
            {
                // The catch covers creating the folder, writing the file and opening it. If
                // opening fails, the file stays on disk and the page receives
                // DownloadedFileOpenFailed.
                Logger?.LogWarning(innerEx, "Failed to write downloaded file to disk");
                SendError(EventMessageTypes.BridgeDownloadedFileOpenFailed);
            }
        }

        /// <summary>
        /// Deletes a file and echoes driveId and itemId on success, so the page can remove that
        /// entry from its view.
        /// </summary>
        private async Task DeleteFileCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<DriveItemRequest>(
                jsonString,
                JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var itemId = data?.Data?.ItemId;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            // The service returns a bool here, not a null-or-value result; false becomes
            // BridgeFileDeletionFailed.
            var success = await _sharePointService.DeleteFileAsync(driveId, itemId, cancellationTokenSource.Token).ConfigureAwait(false);
            if (!success)
            {
                SendError(EventMessageTypes.BridgeFileDeletionFailed);
                return;
            }

            SendBridgeMessage(EventMessageTypes.BridgeFileDeletionCompleted, new { driveId, itemId });
        }

        /// <summary>
        /// Renames a file and/or changes its description; the reply carries the updated entry
        /// returned by the service.
        /// </summary>
        private async Task UpdateFileCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<UpdateFileRequest>(
                jsonString,
                JsonSerializerSettings);

            var input = data?.Data;
            var driveId = input?.DriveId;
            var itemId = input?.ItemId;
            var name = input?.Name;
            var description = input?.Description;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            // At least one field must be present. An empty string counts as present and is passed
            // on, so only two nulls are rejected here.
            if (name == null && description == null)
            {
                SendError(EventMessageTypes.BridgeInvalidUpdateInput);
                return;
            }

            SharePointItemEntry? updatedItem = null;
            // An ArgumentException from the service is reported as invalid input rather than as a
            // failed update; any other exception goes up to ExceptionCatcher.
            try
            {
                updatedItem = await _sharePointService.UpdateFileAsync(
                    driveId,
                    itemId,
                    name,
                    description,
                    cancellationTokenSource.Token).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                SendError(EventMessageTypes.BridgeInvalidUpdateInput);
                return;
            }

            if (updatedItem == null)
            {
                SendError(EventMessageTypes.BridgeFileUpdateFailed);
                return;
            }

            SendBridgeMessage(
                EventMessageTypes.BridgeFileUpdateCompleted,
                new { itemId, item = updatedItem });
        }

        /// <summary>
        /// Passes the page's query object to the service unchanged, because
        /// AdvancedSearchRequest.Data already has the service's query type.
        /// </summary>
        private async Task SearchItemsAdvancedCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<AdvancedSearchRequest>(jsonString, JsonSerializerSettings);
            var query = data?.Data;
            // A missing data object ends the command silently, the same as the missing-id cases.
            if (query == null)
            {
                return;
            }

            var response = await _sharePointService.SearchItemsAdvancedAsync(query, cancellationTokenSource.Token).ConfigureAwait(false);

            if (response == null)
            {
                SendError(EventMessageTypes.BridgeSearchItemsAdvancedFailed);
                return;
            }

            // Sends only the page-relevant members; with the camelCase settings they come out as
            // value, total and nextFrom, and a null member is omitted.
            SendBridgeMessage(
                EventMessageTypes.BridgeSearchItemsAdvancedCompleted,
                new { response.Value, response.Total, response.NextFrom });
        }

        /// <summary>
        /// Searches sites with an optional term; no field is required, so a missing term is passed
        /// to the service as null.
        /// </summary>
        private async Task GetSiteListCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<SiteListRequest>(
                jsonString,
                JsonSerializerSettings);
            var searchTerm = data?.Data?.SearchTerm;

            // A fixed limit of 25 results per request; the page cannot change it.
            var topCount = 25;
            var siteList = await _sharePointService.GetSiteListAsync(searchTerm, topCount, cancellationTokenSource.Token).ConfigureAwait(false);
            if (siteList == null)
            {
                SendError(EventMessageTypes.BridgeSiteListRetrievalFailed);
                return;
            }

            SendBridgeMessage(EventMessageTypes.BridgeSiteListRetrievalCompleted, siteList);
        }

        /// <summary>
        /// Creates a folder named data.name under the given parent; all three ids or names are
        /// required.
        /// </summary>
        private async Task CreateFolderCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<CreateFolderRequest>(jsonString, JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var parentFolderId = data?.Data?.ParentFolderId;
            var folderName = data?.Data?.Name;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(parentFolderId) || string.IsNullOrEmpty(folderName))
            {
                return;
            }

            // Conflict handling comes from data.behavior; a missing or unknown value gives Fail,
            // so an existing name is not silently replaced.
            var sharePointConflictBehavior = GetSharePointConflictBehavior(data?.Data?.Behavior);
            var folder = await _sharePointService.CreateFolderAsync(
                driveId,
                parentFolderId,
                folderName,
                sharePointConflictBehavior,
                cancellationTokenSource.Token).ConfigureAwait(false);

            if (folder == null)
            {
                SendError(EventMessageTypes.BridgeFolderCreationFailed);
                return;
            }

            SendBridgeMessage(EventMessageTypes.BridgeFolderCreationCompleted, new { driveId, parentFolderId, folder });
        }

        /// <summary>
        /// Deletes a folder. The reply names it folderId instead of itemId.
        /// </summary>
        private async Task DeleteFolderCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<DeleteFolderRequest>(jsonString, JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var itemId = data?.Data?.ItemId;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            // Recursive is nullable so that leaving it out is different from false; an absent
            // value means a recursive delete.
            var recursive = data?.Data?.Recursive ?? true;
            var success = await _sharePointService.DeleteFolderAsync(driveId, itemId, recursive, cancellationTokenSource.Token).ConfigureAwait(false);
            if (!success)
            {
                SendError(EventMessageTypes.BridgeFolderDeletionFailed);
                return;
            }

            SendBridgeMessage(EventMessageTypes.BridgeFolderDeletionCompleted, new { driveId, folderId = itemId });
        }

        /// <summary>
        /// Fetches the version history of a file and echoes itemId with the versions.
        /// </summary>
        private async Task GetFileVersionsCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<DriveItemRequest>(
                jsonString,
                JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var itemId = data?.Data?.ItemId;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            var versions = await _sharePointService.GetFileVersionsAsync(driveId, itemId, cancellationTokenSource.Token).ConfigureAwait(false);
            if (versions == null)
            {
                SendError(EventMessageTypes.BridgeFileVersionsRetrievalFailed);
                return;
            }

            SendBridgeMessage(EventMessageTypes.BridgeFileVersionsRetrievalCompleted, new { itemId, versions });
        }

        /// <summary>
        /// Same flow and error mapping as UpdateFileCommandAsync, but for folders, with
        /// BridgeFolderUpdateFailed on a null result.
        /// </summary>
        private async Task UpdateFolderCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<UpdateFolderRequest>(
                jsonString,
                JsonSerializerSettings);

            var input = data?.Data;
            var driveId = input?.DriveId;
            var itemId = input?.ItemId;
            var name = input?.Name;
            var description = input?.Description;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            if (name == null && description == null)
            {
                SendError(EventMessageTypes.BridgeInvalidUpdateInput);
                return;
            }

            SharePointItemEntry? updatedItem = null;
            try
            {
                updatedItem = await _sharePointService.UpdateFolderAsync(
                    driveId,
                    itemId,
                    name,
                    description,
                    cancellationTokenSource.Token).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                SendError(EventMessageTypes.BridgeInvalidUpdateInput);
                return;
            }

            if (updatedItem == null)
            {
                SendError(EventMessageTypes.BridgeFolderUpdateFailed);
                return;
            }

            SendBridgeMessage(
                EventMessageTypes.BridgeFolderUpdateCompleted,
                new { itemId, item = updatedItem });
        }

        /// <summary>
        /// Takes no input. When no user is returned, it only logs at debug level and sends nothing
        /// back to the page.
        /// </summary>
        private async Task GetCurrentUserCommandAsync()
        {
            var user = await _sharePointService.GetCurrentUserAsync(cancellationTokenSource.Token).ConfigureAwait(false);
            if (user == null)
            {
                Logger?.LogDebug("The current user could not be retrieved");
                return;
            }

            SendBridgeMessage(EventMessageTypes.BridgeCurrentUserRetrievalCompleted, new { user });
        }

        /// <summary>
        /// Creates a sharing link. Link type, inherited-permission flag, expiry and password come
        /// straight from the request; only the link type is mapped first.
        /// </summary>
        private async Task CreateSharingLinkCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<CreateSharingLinkRequest>(
                jsonString,
                JsonSerializerSettings);

            var input = data?.Data;
            var driveId = input?.DriveId;
            var itemId = input?.ItemId;
            var linkTypeString = input?.LinkType;

            // linkType must be present, but a present value that is not recognised is handled
            // separately below with its own error.
            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(linkTypeString))
            {
                return;
            }

            // For example, "Edit" maps to Collaborators because the comparison ignores case, while
            // "write" maps to null and gets BridgeInvalidLinkType.
            var linkType = GetSharingLinkType(linkTypeString);
            if (!linkType.HasValue)
            {
                SendError(EventMessageTypes.BridgeInvalidLinkType);
                return;
            }

            // The optional values may be null and are passed as they are; how the service treats
            // null is left to the service.
            var link = await _sharePointService.CreateSharingLinkAsync(
                driveId,
                itemId,
                linkType.Value,
                input?.RetainInheritedPermissions,
                input?.ExpirationDateTime,
                input?.Password,
                cancellationTokenSource.Token).ConfigureAwait(false);

            if (link == null)
            {
                SendError(EventMessageTypes.BridgeSharingLinkCreationFailed);
                return;
            }

            SendBridgeMessage(
                EventMessageTypes.BridgeSharingLinkCreationCompleted,
                new { driveId, itemId, link });
        }

        /// <summary>
        /// Removes the permission with data.permissionId from the item; all three ids are required
        /// and echoed on success.
        /// </summary>
        private async Task DeleteSharingLinkCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<DeleteSharingLinkRequest>(
                jsonString,
                JsonSerializerSettings);

            var driveId = data?.Data?.DriveId;
            var itemId = data?.Data?.ItemId;
            var permissionId = data?.Data?.PermissionId;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(permissionId))
            {
                return;
            }

            var success = await _sharePointService.DeleteSharingLinkAsync(
                    driveId,
                    itemId,
                    permissionId,
                    cancellationTokenSource.Token).ConfigureAwait(false);

            if (!success)
            {
                SendError(EventMessageTypes.BridgeSharingLinkDeletionFailed);
                return;
            }

            SendBridgeMessage(
                EventMessageTypes.BridgeSharingLinkDeletionCompleted,
                new { driveId, itemId, permissionId });
        }

        /// <summary>
        /// Checks out a file; the reply echoes driveId and itemId on success.
        /// </summary>
        private async Task CheckoutFileCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<CheckoutFileRequest>(jsonString, JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var itemId = data?.Data?.ItemId;

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            var success = await _sharePointService.CheckoutFileAsync(
                driveId,
                itemId,
                cancellationTokenSource.Token).ConfigureAwait(false);

            if (!success)
            {
                SendError(EventMessageTypes.BridgeFileCheckoutFailed);
                return;
            }

            SendBridgeMessage(
                EventMessageTypes.BridgeFileCheckoutCompleted,
                new { driveId, itemId });
        }

        /// <summary>
        /// Checks in a file with an optional comment and check-in kind.
        /// </summary>
        private async Task CheckinFileCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<CheckinFileRequest>(jsonString, JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var itemId = data?.Data?.ItemId;
            var comment = data?.Data?.Comment;
            // Mapped before the id check. An unknown or missing value becomes null and is still
            // sent to the service, not rejected.
            var checkInAs = GetSharePointCheckInAs(data?.Data?.CheckInAs);

            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId))
            {
                return;
            }

            var success = await _sharePointService.CheckinFileAsync(
                driveId,
                itemId,
                comment,
                checkInAs,
                cancellationTokenSource.Token).ConfigureAwait(false);

            if (!success)
            {
                SendError(EventMessageTypes.BridgeFileCheckinFailed);
                return;
            }

            SendBridgeMessage(
                EventMessageTypes.BridgeFileCheckinCompleted,
                new { driveId, itemId });
        }

        /// <summary>
        /// Same save-and-open flow as DownloadFileCommandAsync, but for one version given by
        /// versionId, with its own error types.
        /// </summary>
        private async Task DownloadFileVersionCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<FileVersionRequest>(
                jsonString,
                JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var itemId = data?.Data?.ItemId;
            var versionId = data?.Data?.VersionId;
            var fileName = data?.Data?.FileName;

            // versionId is required here, in addition to the drive and item ids; fileName stays
            // optional.
            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(versionId))
            {
                return;
            }

            var fileBytes = await _sharePointService.DownloadFileVersionAsync(
                driveId,
                itemId,
                versionId,
                cancellationTokenSource.Token).ConfigureAwait(false);

            if (fileBytes == null)
            {
                SendError(EventMessageTypes.BridgeFileVersionDownloadFailed);
                return;
            }

            // Like a normal download, each version gets a new Guid folder, so two versions saved
            // under one name do not collide.
            try
            {
                var baseDir = Path.Combine(
                    Path.GetTempPath(),
                    AppAdaptor.AppName,
                    BaseWebViewFormName,
                    Guid.NewGuid().ToString("N"));
                _ = Directory.CreateDirectory(baseDir);

                var fullPath = GetDownloadFilePath(baseDir, fileName);
                File.WriteAllBytes(fullPath, fileBytes);

                _ = Process.Start(new ProcessStartInfo(fullPath) { UseShellExecute = true });
                SendBridgeMessage(
                    EventMessageTypes.BridgeFileVersionDownloadCompleted,
                    new { itemId, versionId, filePath = fullPath });
            }
            catch (Exception innerEx)
            {
                Logger?.LogWarning(innerEx, "Failed to write downloaded file version to disk");
                SendError(EventMessageTypes.BridgeDownloadedFileVersionOpenFailed);
            }
        }

        /// <summary>
        /// Builds the path for a downloaded file and keeps it directly inside baseDir, whatever
        /// name the page sends.
        /// </summary>
        private static string GetDownloadFilePath(string baseDir, string? fileName)
        {
            // GetFileName removes any directory part, so "..\\x\\report.docx" becomes
            // "report.docx", and "docs\\" becomes empty.
            var name = string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetFileName(fileName);
            // Names that cannot act as a file, such as empty, blank, "." or "..", are replaced
            // with the fixed name "download".
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
            {
                name = "download";
            }

            // Trailing separators are removed so the value compares equal to GetDirectoryName,
            // which returns a path without one.
            var fullBaseDir = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(Path.Combine(fullBaseDir, name));
            // Second guard: if the resolved file's parent is not exactly baseDir (compared
            // ignoring case, like Windows paths), the name is dropped and "download" is used. For
            // example, baseDir C:\\T\\ab with "a.docx" gives C:\\T\\ab\\a.docx, which passes.
            if (!string.Equals(Path.GetDirectoryName(fullPath), fullBaseDir, StringComparison.OrdinalIgnoreCase))
            {
                fullPath = Path.Combine(fullBaseDir, "download");
            }

            return fullPath;
        }

        /// <summary>
        /// Maps the page's conflict word to the enum, ignoring case: "rename" and "replace" map to
        /// their members, and anything else gives Fail.
        /// </summary>
        private static SharePointConflictBehavior GetSharePointConflictBehavior(string? conflictBehaviorString)
        {
            if (string.IsNullOrEmpty(conflictBehaviorString))
            {
                return SharePointConflictBehavior.Fail;
            }

            if (string.Equals(conflictBehaviorString, "rename", StringComparison.OrdinalIgnoreCase))
            {
                return SharePointConflictBehavior.Rename;
            }

            if (string.Equals(conflictBehaviorString, "replace", StringComparison.OrdinalIgnoreCase))
            {
                return SharePointConflictBehavior.Replace;
            }

            return SharePointConflictBehavior.Fail;
        }

        /// <summary>
        /// Maps the page's link words to access kinds: view to Open, organization to Company, edit
        /// to Collaborators. It returns null for a missing or unknown word, which the caller
        /// reports as an invalid link type.
        /// </summary>
        private static SharePointSharingLinkAccess? GetSharingLinkType(string? linkType)
        {
            if (string.IsNullOrEmpty(linkType))
            {
                return default;
            }

            if (string.Equals(linkType, "view", StringComparison.OrdinalIgnoreCase))
            {
                return SharePointSharingLinkAccess.Open;
            }

            if (string.Equals(linkType, "organization", StringComparison.OrdinalIgnoreCase))
            {
                return SharePointSharingLinkAccess.Company;
            }

            if (string.Equals(linkType, "edit", StringComparison.OrdinalIgnoreCase))
            {
                return SharePointSharingLinkAccess.Collaborators;
            }

            return default(SharePointSharingLinkAccess?);
        }

        /// <summary>
        /// Accepts "minor" or "published" in any case; anything else, including null, gives null,
        /// so the service receives no check-in kind.
        /// </summary>
        private static SharePointCheckInAs? GetSharePointCheckInAs(string? checkInAs)
        {
            if (string.IsNullOrEmpty(checkInAs))
            {
                return default(SharePointCheckInAs?);
            }

            if (string.Equals(checkInAs, "minor", StringComparison.OrdinalIgnoreCase))
            {
                return SharePointCheckInAs.Minor;
            }

            if (string.Equals(checkInAs, "published", StringComparison.OrdinalIgnoreCase))
            {
                return SharePointCheckInAs.Published;
            }

            return default(SharePointCheckInAs?);
        }

        /// <summary>
        /// Uploads the document open in the active Word window to the given folder. It always uses
        /// Replace and keeps the local file name.
        /// </summary>
        private async Task UploadFileCommandAsync(string jsonString)
        {
            var data = JsonConvert.DeserializeObject<UploadFileRequest>(jsonString, JsonSerializerSettings);
            var driveId = data?.Data?.DriveId;
            var parentFolderId = data?.Data?.ParentFolderId;

            // Unlike the other handlers, missing ids here send an explicit invalid-input error
            // instead of returning silently.
            if (string.IsNullOrEmpty(driveId) || string.IsNullOrEmpty(parentFolderId))
            {
                SendError(EventMessageTypes.BridgeFileUploadInvalidInput);
                return;
            }

            // The window comes from the add-in's app adaptor; if there is no adaptor or no active
            // window, the page is told the document cannot be read.
            var window = Globals.ThisAddIn.GetAppAdaptor()?.TryGetActiveWindow();
            if (window == null)
            {
                SendError(EventMessageTypes.BridgeCannotGetActiveDocument);
                return;
            }

            Document doc;
            string fullName;
            string localFileName;
            bool isCloudDocument;
            try
            {
                doc = window.Document;
                // Word gives an empty Path for a document that has never been saved, so there is
                // no file name to upload under.
                if (string.IsNullOrEmpty(doc.Path))
                {
                    SendError(EventMessageTypes.BridgeDocumentNotSaved);
                    return;
                }

                fullName = doc.FullName;
                localFileName = Path.GetFileName(fullName);
                // Only names ending in the Word document extension from FileExtensions are
                // accepted, compared ignoring case.
                if (!localFileName.EndsWith(FileExtensions.WordDocument, StringComparison.OrdinalIgnoreCase))
                {
                    SendError(EventMessageTypes.BridgeDocumentNotSupported);
                    return;
                }

                // A local path such as C:\\Docs\\a.docx parses as an absolute file URI and counts
                // as local. A web address, or a name that does not parse, counts as cloud.
                isCloudDocument = !IsAbsoluteFileUriToLocalPath(fullName);
                if (!isCloudDocument)
                {
                    // Only local files are saved first, so the bytes read from disk next include
                    // the current edits. Save is inside the try, so a COM failure while saving is
                    // also reported as CannotGetActiveDocument.
                    doc.Save();
                }
            }
            catch (COMException comEx)
            {
                Logger?.LogWarning(comEx, "Cannot get the current document for upload");
                SendError(EventMessageTypes.BridgeCannotGetActiveDocument);
                return;
            }

            byte[] fileBytes;
            try
            {
                // COM and IO failures become BridgeDocumentReadFailed; other exception types go up
                // to ExceptionCatcher.
                fileBytes = GetDocumentContent(doc, fullName, isCloudDocument);
            }
            catch (COMException comEx)
            {
                Logger?.LogError(comEx, "Cannot get the flat OPC XML of the document being uploaded");
                SendError(EventMessageTypes.BridgeDocumentReadFailed);
                return;
            }
            catch (IOException ioEx)
            {
                Logger?.LogError(ioEx, "Cannot create the Word OpenXML package for the document being uploaded");
                SendError(EventMessageTypes.BridgeDocumentReadFailed);
                return;
            }

            // Replace means an existing file with the same name in the target folder is
            // overwritten.
            var uploadedItem = await _sharePointService.UploadFileAsync(
                driveId,
                parentFolderId,
                localFileName,
                fileBytes,
                SharePointConflictBehavior.Replace,
                cancellationTokenSource.Token).ConfigureAwait(false);

            if (uploadedItem == null)
            {
                SendError(EventMessageTypes.BridgeFileUploadFailed);
                return;
            }

            SendBridgeMessage(
                EventMessageTypes.BridgeFileUploadCompleted,
                new { driveId, parentFolderId, item = uploadedItem, fileName = localFileName });
        }

        /// <summary>
        /// True only when the text parses as an absolute URI with the file scheme, which a rooted
        /// Windows path does.
        /// </summary>
        private static bool IsAbsoluteFileUriToLocalPath(string localFilePath)
        {
            var isAbsoluteUri = Uri.TryCreate(localFilePath, UriKind.Absolute, out var uriResult);
            return isAbsoluteUri && uriResult != null && uriResult.IsFile;
        }

        /// <summary>
        /// Reads a whole file into memory.
        /// </summary>
        private static byte[] LoadFileContent(string localFilePath)
        {
            // FileShare.ReadWrite lets the read open a file that another handle, such as the
            // editor's, still holds open for writing.
            using var fs = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            using var memoryStream = new MemoryStream();

            fs.CopyTo(memoryStream);

            return memoryStream.ToArray();
        }

        /// <summary>
        /// Local documents are read from their saved file; cloud documents are rebuilt from the
        /// content held in memory.
        /// </summary>
        private static byte[] GetDocumentContent(Document doc, string fullName, bool isCloudDocument)
        {
            if (!isCloudDocument)
            {
                return LoadFileContent(fullName);
            }

            return CreateWordOpenXmlPackage(doc);
        }

        /// <summary>
        /// Turns the document's in-memory flat OPC XML into a normal package byte array without
        /// saving the document.
        /// </summary>
        private static byte[] CreateWordOpenXmlPackage(Document doc)
        {
            // Saved is read before the export so its value can be restored; if reading it fails,
            // the restore step is skipped.
            bool wasSaved;
            try
            {
                wasSaved = doc.Saved;
            }
            catch
            {
                wasSaved = false;
            }

            // WordOpenXML returns the whole document, unsaved edits included, as a single flat OPC
            // XML string.
            var wordOpenXml = doc.WordOpenXML;

            try
            {
                // If Saved was true before the read and false after, it is set back, so the export
                // does not leave the document marked as changed. Errors here are ignored, because
                // the export already succeeded.
                if (wasSaved && !doc.Saved)
                {
                    doc.Saved = true;
                }
            }
            catch
            {
                /* NOTHING TO DO */
            }

            var flatOpcDocument = XDocument.Parse(wordOpenXml);
            using var memoryStream = new MemoryStream();
            // The package is written into memoryStream, and disposing it at the end of the using
            // block finishes the bytes.
            using (WordprocessingDocument.FromFlatOpcDocument(flatOpcDocument, memoryStream, true))
            {
                /* Completes the Open XML package by writing the saved mutable copy back to the raw stream */
            }

            // Must run after the using block: reading the array while the package is still open
            // would give an unfinished package.
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Loads the bundled page; the dev-mode build uses a separate copy under Forms/DevApp.
        /// </summary>
        private async Task InitializeAsyncThis()
        {
            var path = FeatureConfiguration.IsDevMode
                ? Path.Combine("Forms", "DevApp", "SharePoint", "app.html")
                : Path.Combine("SharePoint", "app.html");

            await NavigateTo(NavigationType.Path, path, false);
        }

        /// <summary>
        /// A status reply is {type: BridgeStatus, data: {status}}; the page tells states apart by
        /// the status string.
        /// </summary>
        private void SendStatus(string status) =>
            SendBridgeMessage(EventMessageTypes.BridgeStatus, new { status });

        /// <summary>
        /// A failure reply is {type: BridgeError, data: {error}}, so the page checks one message
        /// type and reads the kind from error.
        /// </summary>
        private void SendError(string error) =>
            SendBridgeMessage(EventMessageTypes.BridgeError, new { error });

        /// <summary>
        /// Wraps any payload in the {type, data} envelope that the page expects.
        /// </summary>
        private void SendBridgeMessage<T>(string message, T payload) =>
            SendBridgeMessage(new { type = message, data = payload });

        /// <summary>
        /// Can be called from any thread, including pool threads that resume after
        /// ConfigureAwait(false) in the handlers.
        /// </summary>
        private void SendBridgeMessage<T>(T data)
        {
            // Serialized on the calling thread, so only the finished string is passed to the UI
            // thread.
            var json = JsonConvert.SerializeObject(data, JsonSerializerSettings);

            // Before the handle exists or after disposal, the reply is dropped without notice;
            // BeginInvoke would throw without a handle.
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }

            // BeginInvoke queues SendMessage on the UI thread and does not wait for it, so the
            // handler finishes without blocking.
            _ = BeginInvoke(new Action(() => SendMessage(json)));
        }

        /// <summary>
        /// Each request class mirrors the page's envelope, with the command fields in a nested data
        /// object. Every field is nullable, so missing JSON leaves null, and the handlers check for
        /// that.
        /// </summary>
        private class SiteListRequest
        {
            public SiteListRequestData? Data { get; set; }
        }

        private class SiteListRequestData
        {
            public string? SearchTerm { get; set; }
        }

        private class SiteRequest
        {
            public SiteRequestData? Data { get; set; }
        }

        private class SiteRequestData
        {
            public string? SiteId { get; set; }
        }

        private class FolderItemsRequest
        {
            public FolderItemsRequestData? Data { get; set; }
        }

        private class FolderItemsRequestData
        {
            public string? DriveId { get; set; }

            public string? ParentFolderId { get; set; }
        }

        /// <summary>
        /// Carries only the target location; the file contents and name come from the active
        /// document.
        /// </summary>
        private class UploadFileRequest
        {
            public UploadFileRequestData? Data { get; set; }
        }

        private class UploadFileRequestData
        {
            public string? DriveId { get; set; }

            public string? ParentFolderId { get; set; }
        }

        /// <summary>
        /// Shared by download, delete and version-list commands; only the download handler reads
        /// FileName.
        /// </summary>
        private class DriveItemRequest
        {
            public DriveItemRequestData? Data { get; set; }
        }

        private class DriveItemRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }

            public string? FileName { get; set; }
        }

        private class DeleteFolderRequest
        {
            public DeleteFolderRequestData? Data { get; set; }
        }

        private class DeleteFolderRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }

            /// <summary>
            /// Kept nullable so the handler can tell an omitted flag from false and default it to
            /// true.
            /// </summary>
            public bool? Recursive { get; set; }
        }

        private class UpdateFileRequest
        {
            public UpdateFileRequestData? Data { get; set; }
        }

        private class UpdateFileRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }

            public string? Name { get; set; }

            public string? Description { get; set; }
        }

        private class UpdateFolderRequest
        {
            public UpdateFolderRequestData? Data { get; set; }
        }

        private class UpdateFolderRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }

            public string? Name { get; set; }

            public string? Description { get; set; }
        }

        private class CreateFolderRequest
        {
            public CreateFolderRequestData? Data { get; set; }
        }

        private class CreateFolderRequestData
        {
            public string? DriveId { get; set; }

            public string? ParentFolderId { get; set; }

            public string? Name { get; set; }

            public string? Behavior { get; set; }
        }

        private class FileVersionRequest
        {
            public FileVersionRequestData? Data { get; set; }
        }

        private class FileVersionRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }

            public string? VersionId { get; set; }

            public string? FileName { get; set; }
        }

        private class CheckoutFileRequest
        {
            public CheckoutFileRequestData? Data { get; set; }
        }

        private class CheckoutFileRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }
        }

        private class CheckinFileRequest
        {
            public CheckinFileRequestData? Data { get; set; }
        }

        private class CheckinFileRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }

            public string? Comment { get; set; }

            public string? CheckInAs { get; set; }
        }

        private class CreateSharingLinkRequest
        {
            public CreateSharingLinkRequestData? Data { get; set; }
        }

        private class CreateSharingLinkRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }

            public string? LinkType { get; set; }

            public bool? RetainInheritedPermissions { get; set; }

            public string? Password { get; set; }

            /// <summary>
            /// Parsed as DateTimeOffset, so an expiry sent with an offset keeps it when passed to
            /// the service.
            /// </summary>
            public DateTimeOffset? ExpirationDateTime { get; set; }
        }

        private class DeleteSharingLinkRequest
        {
            public DeleteSharingLinkRequestData? Data { get; set; }
        }

        private class DeleteSharingLinkRequestData
        {
            public string? DriveId { get; set; }

            public string? ItemId { get; set; }

            public string? PermissionId { get; set; }
        }

        private class AdvancedSearchRequest
        {
            /// <summary>
            /// Holds the service's own query type, so the page's search fields bind directly with
            /// no mapping step.
            /// </summary>
            public SharePointAdvancedSearchQuery? Data { get; set; }
        }
    }
}
