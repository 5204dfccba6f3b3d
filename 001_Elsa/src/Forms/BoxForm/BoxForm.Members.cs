using System;
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.BoxIntegrationService;
using Elsa.Services.LintService;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Forms.BoxForm
{
    /// <summary>
    /// What the parts of BoxForm share: the constructor BoxTaskPane calls, the fields each part
    /// names (several parts name the same service, store or cancellation source differently), their
    /// texts, and the members BoxForm.cs calls that no part holds.
    /// </summary>
    public sealed partial class BoxForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Locks taken from this pane expire after a working day, so a lock whose unlock was lost
        /// (Word killed, network down) still lapses.
        /// </summary>
        private static readonly TimeSpan BoxFileLockDuration = TimeSpan.FromHours(8);

        private const string DOCX_EXT = ".docx";
        private const string ERR_NOT_DOCX = "Only Word documents (.docx) can be opened.";
        private const string ERR_EMPTY = "Box returned an empty file.";
        private const string ERR_DOWNLOAD = "The file could not be downloaded from Box.";
        private const string ERR_VERSIONS_EMPTY = "The version history could not be read from Box.";
        private const string ERR_VERSION_EMPTY = "Box returned an empty version.";
        /// <summary>
        /// Name of the temporary folder (one per download, {0} = a new GUID).
        /// </summary>
        private const string ID_001 = "ElsaBox-{0}";
        private const string ID_002 = "BoxOpenRequested: download failed";
        private const string ID_003 = "BoxOpenRequested: Word application is not available";
        private const string ID_004 = "BoxOpenRequested: failed to open the file in Word";
        private const string ID_006 = "BoxOpenVersionRequested: download failed";

        /// <summary>
        /// The Elsa server's text correction and session start, which the page's ChatGPTCorrection
        /// and GarratiaNewSession ask for.
        /// </summary>
        private const string CorrectionPath = "/api/chatgpt/correction";
        private const string GarratiaSessionPath = "/api/garratia/sessions";

        // One service, one token store, one credential store and one cancellation source, under
        // the names the parts use.
        private IBoxIntegrationService _boxService => _boxIntegrationService;
        private BoxTokenStorage _tokenStore => _boxTokenStorage;
        private BoxTokenStorage _boxTokenStore => _boxTokenStorage;
        private BoxTokenStorage _boxAuthService => _boxTokenStorage;
        private BoxTokenStorage _oauthService => _boxTokenStorage;
        private BoxCredentialsStorage _boxCredentials => _boxCredentialsStorage;
        private BoxCredentialsStorage _credentialStore => _boxCredentialsStorage;
        private CancellationTokenSource _cts => _cancellationTokenSource;
        private CancellationTokenSource _httpRequestTimeoutCancellationTokenSource => _cancellationTokenSource;
        private ExceptionCatcher DispatcherQueue => _corExceptionCatcher;
        private ExceptionCatcher _uiDispatcher => _corExceptionCatcher;
        private ILogger? _logger => Logger;

        /// <summary>
        /// Documents opened from Box with the lock held, by full path; the same map the close
        /// handler unlocks from.
        /// </summary>
        private ConcurrentDictionary<string, string> _downloadedTempPaths => _openDocumentFileIdsByFullName;

        /// <summary>
        /// Replaced after each picked file (BoxForm.HostObject.cs).
        /// </summary>
        private CancellationTokenSource _tabCancellationTokenSource = new();

        private string? _currentBoxFolderId;
        private string? _selectedFolderId;
        private string? _lastKnownFolderId;
        private string? _cachedAccessToken;
        private string? _lockerUserName;

        /// <summary>
        /// Code and state of the Box sign-in redirect, as the page passed them (RetrieveToken).
        /// </summary>
        private string? _boxCode;
        private string? _boxState;

        /// <summary>
        /// The Box file this pane locked on load; unlocked when the pane closes.
        /// </summary>
        private string? _lockedFileId;

        public BoxForm(ExceptionCatcher exceptionCatcher, IBoxIntegrationService boxIntegrationService)
            : base(exceptionCatcher)
        {
            _corExceptionCatcher = exceptionCatcher;
            _boxIntegrationService = boxIntegrationService;
            _boxCredentialsStorage = new BoxCredentialsStorage();
            _boxTokenStorage = new BoxTokenStorage();

            // The page is loaded first, then the pane's own start (lock check, name, whiteboard,
            // lock, download).
            Load += (_, _) => _ = _corExceptionCatcher.RunAsync(nameof(BoxForm), async () =>
            {
                await BootstrapAfterContentAsync();
                TaskPaneWebViewForm_Load();
            }, true, false);
            FormClosing += (_, _) => TaskPaneWebViewForm_FormClosing();

            var word = Globals.ThisAddIn.Application;
            word.DocumentBeforeClose += HandleDocumentBeforeClose;
            FormClosed += (_, _) =>
            {
                word.DocumentBeforeClose -= HandleDocumentBeforeClose;
                _cancellationTokenSource.Cancel();
            };
        }

        private enum BoxFileLockOutcome
        {
            Acquired,
            LockedByOther,
            LockFailed
        }

        /// <summary>
        /// Texts the pane shows (BoxForm.HostObject.cs). Success is the status the token request reports.
        /// </summary>
        private static class BoxTexts
        {
            public const string Success = "SUCCESS";
            public const string ErrorTitle = "Box";
            public const string Error = "Box reported an error.";
            public const string BoxCredentialsDialogEmpty = "Enter both the client ID and the client secret.";
            public const string BoxCredentialsMissing = "Box client credentials are not set.";
            public const string BoxCredentialsMissingOrExpired = "Please sign in to Box again.";
            public const string FailedToInitiateDownload = "The download could not be started.";
            public const string CorrectionUnavailable = "Text correction is not available.";
            public const string GarratiaSessionUnavailable = "A new session cannot be started from here.";
        }

        private static class BoxErrors
        {
            public const string BoxCredentialsDialogCanceled = "Box client credentials entered";
            public const string LoginToBox = "Box sign-in skipped: no client credentials or token";
            public const string BoxLoginFailedWithMessage = "Box sign-in failed: {Message}";
            public const string ChangeFolderNotLoggedIn = "Box folder change skipped: not signed in";
            public const string ChangeFolderItemsNull = "Box folder {FolderId} could not be listed; the tokens are cleared";
        }

        private static class BoxSuccess
        {
            public const string TokenObtainedSuccessfully = "Box token obtained (refresh token: {HasRefreshToken}, expires in {ExpiresIn} s)";
        }

        /// <summary>
        /// Types of the messages the parts post to the page.
        /// </summary>
        private static class EventIds
        {
            public const string LoadBoxItems = "LoadBoxItems";
        }

        private static class DocMindMessage
        {
            public const string BoxAuthRequired = "BoxAuthRequired";
            public const string BoxError = "BoxError";
            public const string BoxVersions = "BoxVersions";
        }

        /// <summary>
        /// Shapes of the messages BoxForm.Upload.cs posts: a payload alone, or a type with its payload.
        /// </summary>
        private sealed class PayloadMessage<T>
        {
            public PayloadMessage(T payload) { Payload = payload; }
            public T Payload { get; }
        }

        private sealed class TypedMessage<TType, TPayload>
        {
            public TypedMessage(TType type, TPayload payload) { Type = type; Payload = payload; }
            public TType Type { get; }
            public TPayload Payload { get; }
        }

        private partial class BoxFolderMessage
        {
            [JsonProperty("type")]
            private string type = string.Empty;

            [JsonProperty("folderId")]
            private string folderId = string.Empty;

            [JsonProperty("folderName")]
            private string folderName = string.Empty;
        }

        private partial class OpenBoxFileMessage
        {
            public string? Rfc { get => _rfc; set => _rfc = value; }

            public string? Uid => _uid;

            public string? FileName => _fileName;
        }

        private class SaveAsBoxFileMessage
        {
            [JsonConstructor]
            public SaveAsBoxFileMessage(string? uid, string? fileName)
            {
                Uid = uid;
                FileName = fileName;
            }

            public string? Rfc { get; set; }

            public string? Uid { get; }

            public string? FileName { get; }
        }

        private class ReloadBoxFileMessage
        {
            [JsonConstructor]
            public ReloadBoxFileMessage(string? uid, string? fileName)
            {
                Uid = uid;
                FileName = fileName;
            }

            public string? Rfc { get; set; }

            public string? Uid { get; }

            public string? FileName { get; }
        }

        private class UpdateReviewFileMessage
        {
            [JsonConstructor]
            public UpdateReviewFileMessage(string? uid, string? filename, string? fileExtension)
            {
                Uid = uid;
                Filename = filename;
                FileExtension = fileExtension;
            }

            public string? Rfc { get; set; }

            public string? Uid { get; }

            public string? Filename { get; }

            public string? FileExtension { get; }
        }

        /* ************************ sign-in (RetrieveToken) ************************ */

        /// <summary>
        /// Keeps the code and state of the Box sign-in redirect, stores the RFC id and file id the
        /// state carries, exchanges the code for the tokens and shows the pane's start, as after a
        /// login (OnBoxLoginClicked).
        /// </summary>
        private void SaveAccessTokenByUrlQuery(string code, string state)
        {
            _boxCode = code;
            _boxState = state;
            _boxTokenStorage.SaveChannel(GetStateClaim("rfcId"), GetStateClaim("fileId"));
            _ = _corExceptionCatcher.RunAsync(nameof(SaveAccessTokenByUrlQuery), async () =>
            {
                await GetAccessToken(code);
                await LoadFormAsync();
            }, true, false);
        }

        private string GetBoxCode() => _boxCode ?? string.Empty;

        private string GetBoxState() => _boxState ?? string.Empty;

        /// <summary>
        /// The state is a JWT when the sign-in page issued it; its claims name the channel. Null
        /// when there is no state, it is not a JWT, or it lacks the claim.
        /// </summary>
        private string? GetStateClaim(string type)
        {
            var handler = new JwtSecurityTokenHandler();
            if (string.IsNullOrEmpty(_boxState) || !handler.CanReadToken(_boxState))
                return null;
            return handler.ReadJwtToken(_boxState).Claims.FirstOrDefault(c => c.Type == type)?.Value;
        }

        /// <summary>
        /// The organisation id of the channel (a GUID when there is one).
        /// </summary>
        private string? GetBoxUid() => GetStateClaim("uid");

        private string? GetRfcUid() => GetStateClaim("rfcId") ?? _boxTokenStorage.GetRfcId();

        private bool GetIsGarratiaInvitation() => string.Equals(GetStateClaim("isGarratiaInvitation"), "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Exchanges the sign-in redirect's code for the tokens at the Elsa server's Box token
        /// endpoint and stores them as LoginToBox does. Returns the stored access token: without a
        /// code, or when the exchange fails, the one stored before (null before sign-in).
        /// </summary>
        private async Task<string?> GetAccessToken(string code)
        {
            if (string.IsNullOrEmpty(code))
                return _boxTokenStorage.GetAccessToken();

            var tokenResult = await _boxIntegrationService.ExchangeCodeAsync(code, _tabCancellationTokenSource.Token);
            if (tokenResult != null && tokenResult.Status == BoxTexts.Success)
            {
                DateTimeOffset? expiresAt = tokenResult.ExpiresInSeconds.HasValue
                    ? DateTimeOffset.UtcNow.AddSeconds(tokenResult.ExpiresInSeconds.Value)
                    : null;
                _tokenStore.SaveTokens(tokenResult.AccessToken, tokenResult.RefreshToken, expiresAt);
                _logger?.LogInformation(BoxSuccess.TokenObtainedSuccessfully, tokenResult.RefreshToken != null, tokenResult.ExpiresInSeconds);
                await PushBootstrapSettingsToSpaAsync();
            }
            else
            {
                _logger?.LogError(BoxErrors.BoxLoginFailedWithMessage, tokenResult?.Message);
                await ExecuteScript(new { title = BoxTexts.ErrorTitle, message = tokenResult?.Message ?? BoxTexts.Error });
            }

            return _boxTokenStorage.GetAccessToken();
        }

        /* ************************ load: lock check, name, whiteboard ************************ */

        private static class ResponseCodes
        {
            public const int Success = 0;
            public const int IntegrationFolderDoseNotExist = 1;
            public const int IntegrationFolderRestorationFailed = 2;
        }

        private sealed class ErrorValuesTuple
        {
            public int ErrorNum { get; set; }

            public string? ErrorMessage { get; set; }

            public string? Message { get; set; }
        }

        /// <summary>
        /// Outcome of the lock check: Ok, or not with the reason in its body.
        /// </summary>
        private sealed class LockCheckResult
        {
            private readonly ErrorValuesTuple? _body;

            public LockCheckResult(bool ok, ErrorValuesTuple? body = null)
            {
                Ok = ok;
                _body = body;
            }

            public bool Ok { get; }

            public T? Body<T>() where T : class => _body as T;
        }

        /// <summary>
        /// Not Ok only when the pane's Box file is locked by another Box user. Without a file,
        /// a token or an answer there is nothing to refuse.
        /// </summary>
        private async Task<LockCheckResult> CheckIfPathIsLockedFile()
        {
            var fileId = _boxTokenStorage.GetFileId();
            var accessToken = _boxTokenStorage.GetAccessToken();
            if (string.IsNullOrEmpty(fileId) || string.IsNullOrEmpty(accessToken))
                return new LockCheckResult(true);

            var file = await _boxIntegrationService.GetFileInfoAsync(accessToken, fileId, _cancellationTokenSource.Token);
            if (file?.Lock is null)
                return new LockCheckResult(true);

            var user = await _boxIntegrationService.GetCurrentUserAsync(accessToken, _cancellationTokenSource.Token);
            if (user is not null && user.Id == file.Lock.CreatedById)
                return new LockCheckResult(true);

            return new LockCheckResult(false, new ErrorValuesTuple { Message = $"{file.Name} is locked by {file.Lock.CreatedByName ?? Core.Resources.Resources.unknown_user}." });
        }

        /// <summary>
        /// The display name of the pane's file (ErrorMessage). The organisation's integration
        /// folder is the Box folder named after its id; when it is missing that is reported
        /// instead. Null when nothing can be looked up.
        /// </summary>
        private async Task<ErrorValuesTuple?> GetFileNameByGuid(Guid orgUuid)
        {
            var accessToken = _boxTokenStorage.GetAccessToken();
            var fileId = _boxTokenStorage.GetFileId();
            if (string.IsNullOrEmpty(accessToken))
                return null;

            var folderName = orgUuid.ToString("D");
            var found = await _boxIntegrationService.SearchItemsAsync(accessToken, folderName, null, null, _cancellationTokenSource.Token);
            if (found is null)
                return null;
            if (!found.Items.Any(i => i.Type == "folder" && i.Name == folderName))
                return new ErrorValuesTuple { ErrorNum = ResponseCodes.IntegrationFolderDoseNotExist };

            if (string.IsNullOrEmpty(fileId))
                return null;
            var file = await _boxIntegrationService.GetFileInfoAsync(accessToken, fileId, _cancellationTokenSource.Token);
            return file is null ? null : new ErrorValuesTuple { ErrorNum = ResponseCodes.Success, ErrorMessage = file.Name };
        }

        /// <summary>
        /// Creates the organisation's integration folder at the Box root.
        /// </summary>
        private async Task<ErrorValuesTuple> RestorationIntegrationFolder(Guid orgUuid)
        {
            var accessToken = _boxTokenStorage.GetAccessToken();
            var folder = string.IsNullOrEmpty(accessToken)
                ? null
                : await _boxIntegrationService.CreateFolderAsync(accessToken, orgUuid.ToString("D"), "0", _cancellationTokenSource.Token);
            return new ErrorValuesTuple { ErrorNum = folder is null ? ResponseCodes.IntegrationFolderRestorationFailed : ResponseCodes.Success };
        }

        /// <summary>
        /// The page switches views on these messages; data is the JSON the whiteboard starts
        /// from.
        /// </summary>
        private Task GoWhiteboardView(string data) => ExecuteScript(new { type = nameof(GoWhiteboardView), data });

        private Task GoReviewView() => ExecuteScript(new { type = nameof(GoReviewView) });

        private Task RestoreOpenTabsReadDataAsync() => ExecuteScript(new { type = "RestoreOpenTabsReadData" });

        private void GotoCorWhiteboardView(string fileName, string uid, string type)
        {
            _ = GoWhiteboardView(JsonConvert.SerializeObject(new { fileName, uid, type }));
        }

        /* ************************ lock, download, unlock ************************ */

        /// <summary>
        /// Locks the pane's Box file (from the sign-in state) for this user.
        /// </summary>
        private async Task<bool> LockBoxFile()
        {
            var accessToken = _boxTokenStorage.GetAccessToken();
            var fileId = _boxTokenStorage.GetFileId();
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(fileId))
                return false;
            return await LockFileForClipboardAsync(accessToken, fileId, Environment.UserName) == FileLockResult.Success;
        }

        private void RecordOpenedFileForUnlockTracking()
        {
            _lockedFileId = _boxTokenStorage.GetFileId();
        }

        /// <summary>
        /// Opens the locked file in Word under its Box name (BoxForm.Open.cs does the download).
        /// </summary>
        private async Task DownloadBoxFile()
        {
            var accessToken = _boxTokenStorage.GetAccessToken();
            var fileId = _lockedFileId;
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(fileId))
                return;
            var file = await _boxIntegrationService.GetFileInfoAsync(accessToken, fileId, _cancellationTokenSource.Token);
            await HandleBoxOpenRequested(this, (fileId, file?.Name ?? HttpUtility.HtmlDecode(_fileName)));
        }

        /// <summary>
        /// Maps the lock attempt of BoxForm.LockAndListing.cs onto the outcomes the open handler reads.
        /// </summary>
        private async Task<BoxFileLockOutcome> TryLockBoxFileAsync(string accessToken, string fileId, string fileName)
        {
            return await LockFileForClipboardAsync(accessToken, fileId, Environment.UserName) switch
            {
                FileLockResult.Success => BoxFileLockOutcome.Acquired,
                FileLockResult.AlreadyLocked => BoxFileLockOutcome.LockedByOther,
                _ => BoxFileLockOutcome.LockFailed
            };
        }

        /// <summary>
        /// True opens read-only; null cancels.
        /// </summary>
        private bool? PromptOpenLockedFileReadOnly()
        {
            var answer = ShowMessageBox($"The file is locked by {_lockerUserName}. Open it read-only?", BoxTexts.ErrorTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return answer == DialogResult.Yes ? true : null;
        }

        /// <summary>
        /// False opens it for editing without the lock; null cancels.
        /// </summary>
        private bool? PromptOpenWithoutLock()
        {
            var answer = ShowMessageBox("The file could not be locked in Box. Open it for editing anyway?", BoxTexts.ErrorTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            return answer == DialogResult.Yes ? false : null;
        }

        /// <summary>
        /// Unlocks the file this pane locked on load.
        /// </summary>
        private async Task CloseAndUnLockFileAsync()
        {
            var accessToken = _boxTokenStorage.GetAccessToken();
            var fileId = _lockedFileId;
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(fileId))
                return;
            _lockedFileId = null;
            if (await _boxIntegrationService.UnlockFileAsync(accessToken, fileId) is null)
                Logger?.LogWarning("Box unlock on pane close failed for file {FileId}.", fileId);
        }

        /// <summary>
        /// Unlocks the file and shows the pane's start (login or the root folder).
        /// </summary>
        private void UnlockFileAndGoToHomePage(string uid)
        {
            _ = _corExceptionCatcher.RunAsync(nameof(UnlockFileAndGoToHomePage), async () =>
            {
                var accessToken = _boxTokenStorage.GetAccessToken();
                if (!string.IsNullOrEmpty(accessToken))
                    await _boxIntegrationService.UnlockFileAsync(accessToken, uid, _cancellationTokenSource.Token);
                await LoadFormAsync();
            }, true, false);
        }

        /// <summary>
        /// Leaves the file without uploading the document's changes: after the user agrees to
        /// discard them, the file is no longer tracked, is unlocked, and the start is shown.
        /// </summary>
        private void CloseChannelWithoutSavingDocument(string uid)
        {
            if (ConfirmDiscardChanges() != true)
                return;

            foreach (var opened in _openDocumentFileIdsByFullName.Where(p => p.Value == uid).ToList())
                _openDocumentFileIdsByFullName.TryRemove(opened.Key, out _);
            UnlockFileAndGoToHomePage(uid);
        }

        /* ************************ page requests ************************ */

        /// <summary>
        /// Answers GetFileExtension with the extension of the pane's Box file.
        /// </summary>
        private void SendInformationAboutFile()
        {
            _ = _corExceptionCatcher.RunAsync(nameof(SendInformationAboutFile), async () =>
            {
                var accessToken = _boxTokenStorage.GetAccessToken();
                var fileId = _boxTokenStorage.GetFileId();
                var file = string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(fileId)
                    ? null
                    : await _boxIntegrationService.GetFileInfoAsync(accessToken, fileId, _cancellationTokenSource.Token);
                var name = file?.Name ?? HttpUtility.HtmlDecode(_fileName) ?? string.Empty;
                await ExecuteScript(new { type = MessageTypes.GetFileExtension, fileName = name, fileExtension = Path.GetExtension(name) });
            }, true, false);
        }

        /// <summary>
        /// Answers ChatGPTCorrection with the corrected content from the Elsa server's correction
        /// endpoint; without an answer the page is told that the correction is not available.
        /// </summary>
        private void SendResponseToGPT(string content)
        {
            _ = _corExceptionCatcher.RunAsync(nameof(SendResponseToGPT), async () =>
            {
                var answer = await ElsaServerJson.PostAsync<JObject>(Globals.ThisAddIn.GetElsaServerService(), CorrectionPath, new { content }, Logger, _cancellationTokenSource.Token);
                if (answer?.Value<string>("content") is not { } corrected)
                {
                    await ShowMessageAsync(BoxTexts.CorrectionUnavailable);
                    return;
                }
                await ExecuteScript(new { type = MessageTypes.ChatGPTCorrection, content = corrected });
            }, true, false);
        }

        /// <summary>
        /// Answers GarratiaNewSession with the id of the session the Elsa server started for the
        /// value and file; without an answer the page is told that it cannot be started.
        /// </summary>
        private Task StartGarratiaSoftSessionAsync(string value, string fileName)
        {
            return _corExceptionCatcher.RunAsync(nameof(StartGarratiaSoftSessionAsync), async () =>
            {
                var answer = await ElsaServerJson.PostAsync<JObject>(Globals.ThisAddIn.GetElsaServerService(), GarratiaSessionPath, new { value, fileName }, Logger, _cancellationTokenSource.Token);
                if (answer?.Value<string>("session_id") is not { } sessionId)
                {
                    await ShowMessageAsync(BoxTexts.GarratiaSessionUnavailable);
                    return;
                }
                await ExecuteScript(new { type = MessageTypes.GarratiaNewSession, sessionId, fileName });
            }, true, false);
        }

        /// <summary>
        /// Sends the page the current Box context (BoxForm.HostObject.cs).
        /// </summary>
        private async Task PushBootstrapSettingsToSpaAsync()
        {
            await ExecuteScript(new { type = nameof(BoxPickerContext), context = await BuildContextAsync() });
        }

        /// <summary>
        /// Opens the picked file (BoxForm.Open.cs downloads, locks and opens it, and reports its own
        /// failures); returns the file id.
        /// </summary>
        private async Task<string?> DownloadFileFromRootAsync(string accessToken, string fileId, string fileName, IBoxIntegrationService service)
        {
            await HandleBoxOpenRequested(this, (fileId, fileName));
            return fileId;
        }

        /// <summary>
        /// Shows a folder's items (BoxForm.LockAndListing.cs); "0" or empty is the root.
        /// </summary>
        private async Task NavigateToFolderAsync(string folderId)
        {
            _selectedFolderId = folderId;
            await LoadBoxItemsAsync();
        }

        /// <summary>
        /// Lists the Box items matching the query in the same shape as a folder listing.
        /// </summary>
        private async Task SearchItemsAsync(string query)
        {
            var accessToken = _boxTokenStore.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(query))
                return;

            var result = await _boxIntegrationService.SearchItemsAsync(accessToken, query, null, null, _cancellationTokenSource.Token);
            if (result is null)
            {
                Logger?.LogWarning("Box search for {Query} failed.", query);
                return;
            }

            await PostMessageToWebViewAsync(new
            {
                type = "itemsListResponse",
                items = result.Items.Select(item => new { id = item.Id, name = item.Name, type = item.Type }).ToList()
            });
        }

        /// <summary>
        /// Copies a Box file into its own folder as "name (copy).ext" and shows the folder again.
        /// </summary>
        private async Task CloneDocumentAsync(string fileId, string fileName)
        {
            var accessToken = _boxTokenStorage.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                await SendMessageAsync(new { type = DocMindMessage.BoxAuthRequired });
                return;
            }

            var file = await _boxIntegrationService.GetFileInfoAsync(accessToken, fileId, _cancellationTokenSource.Token);
            var content = await _boxIntegrationService.DownloadFileAsync(accessToken, fileId, _cancellationTokenSource.Token);
            if (file is null || content is null)
            {
                await SendMessageAsync(new { type = DocMindMessage.BoxError, message = ERR_DOWNLOAD });
                return;
            }

            var copyName = Path.GetFileNameWithoutExtension(fileName) + " (copy)" + Path.GetExtension(fileName);
            var upload = await _boxIntegrationService.UploadFileAsync(accessToken, file.ParentId ?? "0", copyName, content, _cancellationTokenSource.Token);
            if (upload?.FileId is null)
            {
                await SendMessageAsync(new { type = DocMindMessage.BoxError, message = upload?.Message ?? ERR_DOWNLOAD });
                return;
            }

            await RefreshItemsIfCurrentFolderAsync(file.ParentId ?? "0");
        }
    }
}
