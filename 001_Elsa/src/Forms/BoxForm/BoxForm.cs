/*
 * Runs a Word task pane that hosts a web view for working on Box files. On load it checks whether
 * the file is locked and resolves a display name. It then posts start-up data to the whiteboard
 * page, tries to lock the Box file and downloads it only if that lock succeeded, and always ends
 * in the review view. The page drives everything else through JSON messages that MessageReceived
 * dispatches by type to handlers. Files that are locked successfully are recorded in a map from
 * Word full path to Box file id, so HandleDocumentBeforeClose can unlock them when Word closes the
 * document. Helpers turn an open Word document, or a file on disk, into package bytes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.BoxIntegrationService;
using Elsa.Services;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Document = Microsoft.Office.Interop.Word.Document;
using Elsa.Core.Resources;

namespace Elsa.Forms.BoxForm
{
    public sealed partial class BoxForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Fixed eight-hour span, held once for all instances of the form.
        /// </summary>
        private static readonly TimeSpan AccessTokenExpiredSkew = TimeSpan.FromHours(8);
        private readonly IBoxIntegrationService _boxIntegrationService;
        private readonly BoxCredentialsStorage _boxCredentialsStorage;
        private readonly CancellationTokenSource _cancellationTokenSource = new();
        private readonly ExceptionCatcher _corExceptionCatcher;
        /// <summary>
        /// Maps a Word document full path to the Box file id it was opened from. OrdinalIgnoreCase
        /// lets paths that differ only in letter case hit the same entry. Entries are removed
        /// atomically by TryRemove in HandleDocumentBeforeClose.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _openDocumentFileIdsByFullName = new(StringComparer.OrdinalIgnoreCase);
        private readonly BoxTokenStorage _boxTokenStorage;
        private string? _lastUploadedFileId = null;
        /// <summary>
        /// Set in InitializeAsync to the HTML-encoded Box name or the prefixed fallback, and shown
        /// as the text of the upload confirmation box.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Asks ElsaLogger for a new logger each time the property is read; nothing is cached.
        /// </summary>
        ILogger Logger => ElsaLogger.Instance.CreateLogger(nameof(BoxForm));

        /// <summary>
        /// Word close hook. It never sets cancel, so the close always goes ahead, and the unlock
        /// runs in the background after this method returns.
        /// </summary>
        private void HandleDocumentBeforeClose(Document doc, ref bool cancel)
        {
            string? fullName;

            // Reading FullName through COM can throw while Word is tearing the document down; in
            // that case the unlock is skipped rather than guessed.
            try
            {
                fullName = doc.FullName;
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Box unlock skipped: doc.FullName unavailable during close.");
                return;
            }

            if (string.IsNullOrEmpty(fullName))
            {
                return;
            }

            // TryRemove both checks and claims the entry. A document not opened from Box, or a
            // second close event for the same path, finds nothing and returns.
            if (!_openDocumentFileIdsByFullName.TryRemove(fullName, out var fileId))
            {
                return;
            }

            // The token is read here, before the background task starts, so the task uses the
            // value current at close time.
            var accessToken = _boxTokenStorage.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken))
            {
                Logger?.LogWarning("Box unlock skipped: no access token. File {FileId} stays locked until channel is reopened.", fileId);
                return;
            }

            Logger?.LogInformation("Unlocking Box file {FileId} after Word close (path: {FullName}).", fileId, fullName);

            // The task is discarded, not awaited, so Word is not held up by the network call;
            // failures go through _corExceptionCatcher.
            _ = _corExceptionCatcher.RunAsync(nameof(BoxForm), async () =>
            {
                var result = await _boxIntegrationService.UnlockFileAsync(accessToken, fileId);
                // A null result from UnlockFileAsync is the only failure signal checked here.
                if (result is null)
                {
                    Logger?.LogWarning("Box unlock call failed for file {FileId} (file may have been deleted).", fileId);
                }
            }, true, false);
        }

        protected sealed override void InitializeThis()
        {
            // With Font scaling, these 6x13 base dimensions are compared against the actual font
            // to rescale child controls.
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Text = Resources.BoxIntegrate;
            Name = nameof(BoxForm);
        }

        protected sealed override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = false;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            // DockStyle.Fill makes the web view take the whole client area, so the Location set
            // above has no visible effect once docked.
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        /// <summary>
        /// async void cannot hand exceptions back to a caller, so everything from InitializeAsync
        /// is caught and logged here.
        /// </summary>
        private async void TaskPaneWebViewForm_Load()
        {
            try
            {
                await InitializeAsync();
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "BoxForm load failed.");
            }
        }

        private async Task InitializeAsync()
        {
            var uid = GetBoxUid();
            // Stays false unless LockBoxFile succeeds; the finally block reads it to decide
            // whether to download.
            var fileLocked = false;
            
            try
            {
                var lockCheck = await CheckIfPathIsLockedFile();
                if (!lockCheck.Ok)
                {
                    // If the error body is missing or has no message, the generic FileOpenFailed
                    // text is shown.
                    var message = lockCheck.Body<ErrorValuesTuple>()?.Message ??
                                   Resources.FileOpenFailed;
                    
                    Logger?.LogWarning("BoxForm load failed: {Message}", message);
                    
                    await ShowMessageAsync(message);
                    await GoWhiteboardView(string.Empty);
                    // Returning here still runs the finally block: the download is skipped because
                    // fileLocked is false, but the review view and the tab restore still happen.
                    return;
                }
                
                // The name lookup only runs when the uid parses as a Guid. For a uid such as "abc"
                // the lookup is null and the name falls back to the prefix plus the RFC id.
                var fileNameLookup = Guid.TryParse(uid, out var orgUuid) 
                    ? await GetFileNameByGuid(orgUuid)
                    : null;
                
                // When the integration folder is missing, restoration is tried once and the lookup
                // is repeated.
                if (fileNameLookup?.ErrorNum == ResponseCodes.IntegrationFolderDoseNotExist)
                {
                    var result = await RestorationIntegrationFolder(orgUuid);
                    // The property pattern matches only a non-null result carrying the failure
                    // code, so a null result from restoration carries on to the second lookup.
                    if (result is {ErrorNum: ResponseCodes.IntegrationFolderRestorationFailed})
                    {
                        Logger?.LogWarning("BoxForm integration folder restoration failed for Org {OrgUuid}", orgUuid);
                        await ShowMessageAsync(Resources.FileOpenFailed);
                        await GoWhiteboardView(string.Empty);
                        return;
                    }
                    fileNameLookup = await GetFileNameByGuid(orgUuid);
                }
                
                // On success the file name comes back in ErrorMessage and is HTML-encoded before
                // reaching the page; any other code yields "<prefix>(<rfc id>)".
                var filename = fileNameLookup?.ErrorNum == ResponseCodes.Success
                    ? HttpUtility.HtmlEncode(fileNameLookup.ErrorMessage)
                    : $"{Resources.BoxIntegratePrefix}({_boxTokenStorage.GetRfcId()})";

                // Anonymous object serialized by Newtonsoft with its declared lowercase property
                // names. GetBoxCode is called twice, once for code and once to fetch the access
                // token.
                var data = new {code = GetBoxCode(), state = GetBoxState(), rfcId = GetRfcUid(), parsedUid = GetBoxUid(), fileName = filename, accessToken = await GetAccessToken(GetBoxCode()), isGarratiaInvitation = GetIsGarratiaInvitation()};
                this._fileName = filename;

                // The page receives the start-up data before the lock attempt, so it renders even
                // if locking later fails.
                await GoWhiteboardView(Newtonsoft.Json.JsonConvert.SerializeObject(data));

                // Attempt to lock and download
                fileLocked = await LockBoxFile();
                if (fileLocked)
                {
                    // Only successfully locked files are tracked, so only those are unlocked when
                    // Word closes them.
                    RecordOpenedFileForUnlockTracking();
                    Logger?.LogInformation("Box file activated for IWB (filename: {Filename})", this._fileName);
                }
                else
                {
                    Logger?.LogWarning("BoxForm load completed but file lock failed. UID={Uid}, BoxCode={BoxCode}, BoxState={BoxState}, FileId={FileId}",
                        uid,
                        GetBoxCode(),
                        GetBoxState(),
                        _boxTokenStorage.GetFileId());
                }
            }
            finally
            {
                // Runs on success, early return or exception alike; only the download depends on
                // the lock having succeeded.
                if (fileLocked)
                {
                    Logger?.LogInformation("Downloading file.");
                    await DownloadBoxFile();
                }

                await GoReviewView();
                await RestoreOpenTabsReadDataAsync();
            }
        }

        private async Task ShowMessageAsync(string message)
        {
            var remoteObject = new
            {
                type = MessageTypes.ShowMessagebox,
                body = new { message = message }
            };
            // Serialized with System.Text.Json, so the keys stay exactly type, body and message.
            // ExecuteScript below uses Newtonsoft camel-casing instead.
            await baseWebView.ExecuteScriptAsync($"window.postMessage({System.Text.Json.JsonSerializer.Serialize(remoteObject)});");
        }

        private async void TaskPaneWebViewForm_FormClosing()
        {
            // The userLeave script call is not awaited, so the unlock below starts without waiting
            // for the page to run it.
            baseWebView.ExecuteScriptAsync("userLeave()");

            await CloseAndUnLockFileAsync();
        }

        /// <summary>
        /// Sends obj to the page as a window.postMessage payload with camel-cased property names.
        /// The returned task is already complete, so awaiting it adds no waiting.
        /// </summary>
        private Task ExecuteScript(object obj)
        {
            var serializedObject = JsonConvert
                .SerializeObject(obj, SharedJsonSerializerSettings.CamelCasePropertyNames);
            base.ExecuteScript("window.postMessage(" + serializedObject + ");");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true on Yes and null otherwise; false is never returned.
        /// </summary>
        private bool? ConfirmUploadChanges()
        {
            if (ShowMessageBox("" + _fileName + "", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) != DialogResult.Yes)
            {
                return null;
            }

            return true;
        }

        /// <summary>
        /// Same Yes-or-null contract as ConfirmUploadChanges, shown with a warning icon.
        /// </summary>
        private bool? ConfirmDiscardChanges()
        {
            if (ShowMessageBox("", "", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
            {
                return null;
            }

            return true;
        }

        private static bool IsLocalFilePath(string path)
        {
            return Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile;
        }

        private static byte[] ReadFileBytes(string path)
        {
            // FileShare.ReadWrite allows reading a file that Word or another process still holds
            // open for writing.
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var memoryStream = new MemoryStream())
                {
                    fileStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Picks between the bytes on disk and a serialization of the live document, which includes
        /// unsaved edits.
        /// </summary>
        private static byte[] GetDocumentBytes(Document document, string path, bool fromOpenDocument)
        {
            if (!fromOpenDocument)
            {
                return ReadFileBytes(path);
            }

            return GetDocumentBytes(document);
        }

        /// <summary>
        /// Builds a package from Word's in-memory Flat OPC XML instead of the file on disk, so
        /// edits not yet saved are included.
        /// </summary>
        private static byte[] GetDocumentBytes(Document document)
        {
            bool wasSaved;
            try
            {
                // Saved is recorded first; a COM failure is treated as "not saved" so that the
                // restore step below does nothing.
                wasSaved = document.Saved;
            }
            catch
            {
                wasSaved = false;
            }

            var flatOpc = document.WordOpenXML;

            try
            {
                // If reading WordOpenXML cleared the Saved flag on a document that was clean, the
                // flag is set back. Only the true-to-false change is undone.
                if (wasSaved && !document.Saved)
                {
                    document.Saved = true;
                }
            }
            catch
            {
            }

            // WordOpenXML returns a single Flat OPC XML string, which is parsed and converted into
            // a regular package.
            var xDocument = XDocument.Parse(flatOpc);
            using (var memoryStream = new MemoryStream())
            {
                // FromFlatOpcDocument writes the package into memoryStream, and disposing it in
                // the empty block flushes all parts. ToArray still works on a MemoryStream after
                // it has been closed.
                using (WordprocessingDocument.FromFlatOpcDocument(xDocument, memoryStream, true))
                {
                }

                return memoryStream.ToArray();
            }
        }

        private DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var result = DialogResult.None;
            Action show = () => result = MessageBox.Show(text, caption, buttons, icon);

            // A disposed form or one without a window handle cannot host a dialog, so None is
            // returned and the caller treats it as "not Yes".
            if (IsDisposed || !IsHandleCreated)
            {
                Logger?.LogWarning("Message box not shown. IsDisposed={IsDisposed}, IsHandleCreated={IsHandleCreated}", IsDisposed, IsHandleCreated);
                return DialogResult.None;
            }

            // Invoke is synchronous, so result is already set by the time it is returned, even
            // when called from a background thread.
            if (InvokeRequired)
            {
                Invoke(show);
            }
            else
            {
                show();
            }

            return result;
        }

        public override void MessageReceived(string jsonString)
        {
            var settings = SharedJsonSerializerSettings.CamelCasePropertyNames;
            // The message is deserialized first only to read Type, then again into the matching
            // message class. A null message or an unknown type falls through every branch and is
            // ignored.
            var message = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseMessageType>(jsonString, settings);
            if (message?.Type == MessageTypes.RetrieveToken) {
                var retrieveToken = Newtonsoft.Json.JsonConvert.DeserializeObject<RetrieveToken>(jsonString, settings);
                if (retrieveToken?.Code != null && retrieveToken?.State != null) SaveAccessTokenByUrlQuery(retrieveToken.Code, retrieveToken.State);
                return;
            }
            if (message?.Type == MessageTypes.GetFileExtension) {
                SendInformationAboutFile();
                return;
            }
            if (message?.Type == MessageTypes.ChatGPTCorrection) { 
                var getContent = Newtonsoft.Json.JsonConvert.DeserializeObject<GetContent>(jsonString, settings);
                if (getContent?.Content != null) SendResponseToGPT(getContent.Content);
                return;
            }
            if (message?.Type == MessageTypes.LockItem) {
                // Result discarded; the page gets no reply from this branch.
                _ = LockBoxFile();
                return;
            }
            if (message?.Type == MessageTypes.SaveToBox) {
                var saveToBox = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveToBoxMessage>(jsonString, settings);
                // Both Uid and FileName must be present, but only Uid is passed to the upload.
                if (saveToBox?.Uid != null && saveToBox?.FileName != null) _ = UploadActiveDocumentAsync(saveToBox.Uid);
                return;
            }
            if (message?.Type == MessageTypes.UnlockFileAndHome) {
                var unlockFileAndHome = Newtonsoft.Json.JsonConvert.DeserializeObject<UnlockFileAndHome>(jsonString, settings);
                if (unlockFileAndHome?.Uid != null) UnlockFileAndGoToHomePage(unlockFileAndHome.Uid);
                return;
            }
            if (message?.Type == MessageTypes.CloseChannelWithoutSaving) {
                var closeChannelWithoutSaving = Newtonsoft.Json.JsonConvert.DeserializeObject<CloseChannelWithoutSaving>(jsonString, settings);
                if (closeChannelWithoutSaving?.Uid != null) CloseChannelWithoutSavingDocument(closeChannelWithoutSaving.Uid);
                return;
            }
            if (message?.Type == MessageTypes.OpenedBoxFileChange) {
                var openedBoxFileChange = Newtonsoft.Json.JsonConvert.DeserializeObject<OpenedBoxFileChange>(jsonString, settings);
                // Runs only when both uid and filename are present; the rename task is not
                // awaited.
                if (openedBoxFileChange?.Uid != null && openedBoxFileChange?.Filename != null) _ = OnUpdateFileNameAsync(openedBoxFileChange.Uid, openedBoxFileChange.Filename);
                return;
            }
            if (message?.Type == MessageTypes.GotoCorWhiteboardView) {
                var gotoCorWhiteboardView = Newtonsoft.Json.JsonConvert.DeserializeObject<GotoCorWhiteboardViewMessage>(jsonString, settings);
                // Every one of the three fields must be non-null, or the message is dropped.
                if (gotoCorWhiteboardView?.FileName != null && gotoCorWhiteboardView?.Uid != null && gotoCorWhiteboardView?.Type != null) GotoCorWhiteboardView(gotoCorWhiteboardView.FileName, gotoCorWhiteboardView.Uid, gotoCorWhiteboardView.Type);
                return;
            }
            if (message?.Type == MessageTypes.OpenWordFile) {
                var openWordFile = Newtonsoft.Json.JsonConvert.DeserializeObject<OpenWordFileMessage>(jsonString, settings);
                // OpenWordFile, OpenBoxFile and ReloadBoxFile all go through
                // HandleBoxOpenRequested with the same (Uid, FileName) tuple, with this form as
                // sender.
                if (openWordFile?.FileName != null && openWordFile?.Uid != null) _ = HandleBoxOpenRequested(this, (openWordFile.Uid, openWordFile.FileName));
                return;
            }
            if (message?.Type == MessageTypes.GarratiaNewSession) {
                var garratiaNewSession = Newtonsoft.Json.JsonConvert.DeserializeObject<GarratiaNewSession>(jsonString, settings);
                if (garratiaNewSession?.Value != null && garratiaNewSession?.FileName != null)
                {
                    StartGarratiaSoftSessionAsync(garratiaNewSession.Value, garratiaNewSession.FileName);
                }
                return;
            }
            if (message?.Type == MessageTypes.OpenBoxFile) {
                var openBoxFile = Newtonsoft.Json.JsonConvert.DeserializeObject<OpenBoxFileMessage>(jsonString, settings);
                if (openBoxFile?.Uid != null && openBoxFile?.FileName != null) _ = HandleBoxOpenRequested(this, (openBoxFile.Uid, openBoxFile.FileName));
                return;
            }
            if (message?.Type == MessageTypes.SaveAsBoxFile) {
                var saveAsBoxFile = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveAsBoxFileMessage>(jsonString, settings);
                // Handled the same way as SaveToBox: FileName is required, and only Uid is passed
                // on.
                if (saveAsBoxFile?.Uid != null && saveAsBoxFile?.FileName != null) _ = UploadActiveDocumentAsync(saveAsBoxFile.Uid);
                return;
            }
            if (message?.Type == MessageTypes.ReloadBoxFile) {
                var reloadBoxFile = Newtonsoft.Json.JsonConvert.DeserializeObject<ReloadBoxFileMessage>(jsonString, settings);
                if (reloadBoxFile?.Uid != null && reloadBoxFile?.FileName != null) _ = HandleBoxOpenRequested(this, (reloadBoxFile.Uid, reloadBoxFile.FileName));
                return;
            }
            if (message?.Type == MessageTypes.UpdateReviewFile) {
                var updateReviewFile = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateReviewFileMessage>(jsonString, settings);
                // Unlike the two save messages, this needs only Uid.
                if (updateReviewFile?.Uid != null) _ = UploadActiveDocumentAsync(updateReviewFile.Uid);
                return;
            }
        }

        /// <summary>
        /// Message classes bind through [JsonConstructor]. Newtonsoft matches constructor parameter
        /// names to JSON keys without regard to case, which fills the get-only properties; Rfc is
        /// the only settable member.
        /// </summary>
        private class RetrieveToken
        {
            [JsonConstructor]
            public RetrieveToken(string? code, string? state)
            {
                Code = code;
                State = state;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? Code { get; }

            public string? State { get; }
        }

        private class GetContent
        {
            [JsonConstructor]
            public GetContent(string? content)
            {
                Content = content;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? Content { get; }
        }

        private class SaveToBoxMessage
        {
            [JsonConstructor]
            public SaveToBoxMessage(string? uid, string? fileName)
            {
                Uid = uid;
                FileName = fileName;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? Uid { get; }

            public string? FileName { get; }
        }

        private class UnlockFileAndHome
        {
            [JsonConstructor]
            public UnlockFileAndHome(string? uid)
            {
                Uid = uid;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? Uid { get; }
        }

        private class CloseChannelWithoutSaving
        {
            [JsonConstructor]
            public CloseChannelWithoutSaving(string? uid)
            {
                Uid = uid;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? Uid { get; }
        }

        private class OpenedBoxFileChange
        {
            /// <summary>
            /// The parameter is named filename, so a JSON key of either "filename" or "fileName"
            /// binds to it.
            /// </summary>
            [JsonConstructor]
            public OpenedBoxFileChange(string? uid, string? filename)
            {
                Uid = uid;
                Filename = filename;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? Uid { get; }

            public string? Filename { get; }
        }

        private class GotoCorWhiteboardViewMessage
        {
            [JsonConstructor]
            public GotoCorWhiteboardViewMessage(string? fileName, string? uid, string? type)
            {
                FileName = fileName;
                Uid = uid;
                Type = type;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? FileName { get; }

            public string? Uid { get; }

            public string? Type { get; }
        }

        private class OpenWordFileMessage
        {
            [JsonConstructor]
            public OpenWordFileMessage(string? filename, string? uid)
            {
                FileName = filename;
                Uid = uid;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? FileName { get; }

            public string? Uid { get; }
        }

        private class GarratiaNewSession
        {
            [JsonConstructor]
            public GarratiaNewSession(string? value, string? filename)
            {
                Value = value;
                FileName = filename;
            }

            [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Used for deserializing")]
            public string? Rfc { get; set; }

            public string? Value { get; }

            public string? FileName { get; }
        }

        private partial class OpenBoxFileMessage
        {
            /// <summary>
            /// _rfc is not readonly and not set by the constructor, so it stays null until assigned
            /// after construction.
            /// </summary>
            private string? _rfc;
            private readonly string? _uid;
            private readonly string? _fileName;

            /// <summary>
            /// Stores uid and fileName in the readonly fields when Newtonsoft builds this message
            /// from the page's JSON.
            /// </summary>
            [JsonConstructor]
            public OpenBoxFileMessage(string? uid, string? fileName)
            {
                _uid = uid;
                _fileName = fileName;
            }
        }
    }
}
