/*
 * Uploads the current or a given Word document to Mellatia through a hidden form that is built on
 * the UI thread, and keeps one shared instance reachable through static accessors. Instantiate
 * builds the instance and completes a static ready task, which callers await through
 * GetInstanceAsync or WaitUntilReadyAsync. Each public operation then waits on the per-instance
 * form task before it uses the form. Save and update first turn the document into base64 docx,
 * with up to four tries: a saved docx-family file is read from disk, and otherwise Word's flat
 * OOXML is converted to a package. After a successful save, context is written into the document's
 * custom XML and stored for each window, toasts report success or failure, and a finished update
 * also raises an event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Interop;

using DocumentFormat.OpenXml.Packaging;

using Elsa.Authentication.Cognito;
using Elsa.Configuration;
using Elsa.Extensions;
using Elsa.Forms.MellatiaHiddenForm;
using Elsa.Forms.Messages;
using Elsa.Forms.Toast;
using Elsa.Mellatia;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.AppAdaptor;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.MellatiaSavedContextService;
using Elsa.SessionManagement;
using Elsa.Word;

using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;

using Task = System.Threading.Tasks.Task;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Services
{
    /// <summary>
    /// The constructor is private, so instances come only from Instantiate. Dispose clears the
    /// static slot, so a later Instantiate can build a new instance.
    /// </summary>
    public class HiddenWebviewService : IHiddenWebviewService, IDisposable
    {
        /// <summary>
        /// Static, so one catcher is shared by every MellatiaHiddenForm this class creates.
        /// </summary>
        private static readonly ExceptionCatcher _exceptionCatcher = new ExceptionCatcher();

        /// <summary>
        /// Set under _lock by Instantiate and cleared only by Dispose of that same instance. The
        /// accessors read it without the lock.
        /// </summary>
        private static IHiddenWebviewService? _instance;
        /// <summary>
        /// Guards creation in Instantiate so two racing callers cannot both build an instance.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Completed by Instantiate with the instance, and GetInstanceAsync hands out its task.
        /// Dispose replaces it with a fresh, uncompleted source, so waits that start after disposal
        /// last until the next Instantiate.
        /// </summary>
        private static TaskCompletionSource<IHiddenWebviewService> _ready =
            new TaskCompletionSource<IHiddenWebviewService>();

        /// <summary>
        /// Called again on each use instead of once, and may return null; every call site checks
        /// for that.
        /// </summary>
        private readonly Func<IDocumentOperationService?> _documentOperationServiceFactory;
        /// <summary>
        /// Completed on the UI thread once the hidden form exists, faulted if creating it fails,
        /// and cancelled by Dispose if still pending. Operations await it whenever
        /// _mellatiaHiddenForm has not yet been set.
        /// </summary>
        private readonly TaskCompletionSource<MellatiaHiddenForm> _formReady = new TaskCompletionSource<MellatiaHiddenForm>();
        private readonly IMellatiaSavedContextService _mellatiaSavedContextService;
        private readonly IMellatiaUserInfoService _mellatiaUserInfoService;

        /// <summary>
        /// Set inside the posted UI callback, so it stays null until that callback has run.
        /// </summary>
        private MellatiaHiddenForm? _mellatiaHiddenForm;
        private ILogger? _logger;
        /// <summary>
        /// Created on first use and reused after that.
        /// </summary>
        private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger<HiddenWebviewService>();

        /// <summary>
        /// Raised after a successful update with the window handle, project id and document id, in
        /// that order.
        /// </summary>
        public event Action<int, string, string>? UpdateDocumentInMellatiaCompleted;

        private HiddenWebviewService(
            Func<IDocumentOperationService?> documentOperationServiceFactory,
            IMellatiaSavedContextService mellatiaSavedContextService,
            ITokenProvider tokenProvider,
            IMellatiaUserInfoService mellatiaUserInfoService)
        {
            _documentOperationServiceFactory = documentOperationServiceFactory;
            _mellatiaSavedContextService = mellatiaSavedContextService;
            _mellatiaUserInfoService = mellatiaUserInfoService;
            try
            {
                Control? anyControl = null;
                // When a form is open, its thread receives the posted creation; otherwise the
                // current thread does, through a new control.
                if (System.Windows.Forms.Application.OpenForms.Count > 0)
                {
                    // Use an existing open form
                    anyControl = System.Windows.Forms.Application.OpenForms[0];
                }
                else
                {
                    // Create a temporary control just to get an invokable context
                    anyControl = new Control();
                    // BeginInvoke posts to the thread that owns the control's handle, so the
                    // handle is created here, on the current thread, before posting.
                    anyControl.CreateControl();
                }

                // The form must be created on the UI thread, so creation is posted to the thread
                // that owns an open form or this new control. The constructor returns before the
                // form exists; callers wait on _formReady instead of reading _mellatiaHiddenForm
                // directly.
                anyControl.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        // The shared exception catcher and the token provider go to the form; the
                        // provider is not kept in any field of this service.
                        _mellatiaHiddenForm = new MellatiaHiddenForm(_exceptionCatcher, tokenProvider);
                        // TrySetResult leaves the task alone if Dispose has already cancelled it.
                        _formReady.TrySetResult(_mellatiaHiddenForm);

                        var _ = FeatureConfiguration.IsDevMode;
                    }
                    catch (Exception ex)
                    {
                        // A failed creation faults _formReady. Every later save, update or chunk
                        // request then fails when it awaits the form, instead of waiting forever.
                        Logger.LogInformation($"Error creating MellatiaHiddenForm on UI thread: {ex.Message}");
                        _formReady.TrySetException(ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Reached when posting itself throws; the form task is faulted in the same way, so
                // waiters fail instead of hanging.
                Logger.LogInformation($"Failed to start form creation on UI thread: {ex.Message}");
                _formReady.TrySetException(ex);
            }
        }

        /// <summary>
        /// Order matters: dispose the form, cancel a pending form task so its waiters stop, clear
        /// the static slot only if it still holds this instance, then replace the ready source.
        /// </summary>
        public void Dispose()
        {
            _mellatiaHiddenForm?.Dispose();
            if (!_formReady.Task.IsCompleted)
            {
                _formReady.TrySetCanceled();
            }

            // Any other instance in the slot is left in place.
            if (_instance == this)
            {
                _instance = null;
            }

            // Replaced even when this was not the current instance. A later Instantiate completes
            // the new source.
            _ready = new TaskCompletionSource<IHiddenWebviewService>();
        }

        /// <summary>
        /// Steps: get docx content, wait for the form, resolve the organization id, upload, then
        /// tag the document's custom XML, record per-window context and show a toast. Every failure
        /// before the toast shows an error toast and returns false; true is returned only after a
        /// saved response has been tagged.
        /// </summary>
        public async Task<bool> SaveNewDocumentInMellatia(
            RequestSaveDocumentInMellatiaMessagePayload payload,
            Microsoft.Office.Interop.Word.Document? sourceDocument = null,
            int? sourceHwnd = null)
        {
            Logger.LogInformation($"SaveNewDocumentInMellatia called with sourceHwnd: {sourceHwnd}");

            // ConfigureAwait(true) resumes on the captured context, so the Word COM calls after
            // this await run where the call started.
            var docContent = await TryGetDocxContentWithRetryAsync(sourceDocument).ConfigureAwait(true);

            if (docContent == null)
            {
                Logger.LogInformation("Failed to get document content, aborting");
                ShowErrorToast("Failed to add document to workspace");
                return false;
            }

            // The field is read first, and the task is awaited only when the UI callback has not
            // set it yet. A faulted or cancelled task throws into the catch below.
            MellatiaHiddenForm? form = _mellatiaHiddenForm;
            try
            {
                form ??= await _formReady.Task.ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"Error saving document in mellatia: {ex.GetType().Name} - {ex.Message}");
                ShowErrorToast("Failed to add document to workspace");
                return false;
            }

            Logger.LogInformation($"Attempting to get organization ID for document save for project {payload.ProjectId} and document name {payload.DocumentName}");
            // If no organization is selected the id is null, which is handled the same way as an
            // empty id.
            var organizationId = _mellatiaUserInfoService.CurrentSelectedOrganization?.Id;
            if (string.IsNullOrEmpty(organizationId))
            {
                Logger.LogWarning("Cannot send document to mellatia - OrganizationId is null or empty");
                ShowErrorToast("Failed to add document to workspace");
                return false;
            }

            ResponseSaveDocumentInMellatiaMessagePayload? savedDocument = null;
            try
            {
                // The name is sent without its extension, so "Report.docx" becomes "Report". Only
                // ResponseSaveNewDocumentException is caught here; any other exception from the
                // form reaches the caller.
                savedDocument =
                    await form.SaveNewDocument(
                        docContent,
                        organizationId,
                        payload.ProjectId,
                        Path.GetFileNameWithoutExtension(payload.DocumentName)
                    );
            }
            catch (ResponseSaveNewDocumentException ex)
            {
                Logger.LogWarning("Form threw error when sending request to save new document: {ExceptionType} - {ExceptionMessage}", ex.GetType().Name, ex.Message);
                ShowErrorToast("Failed to add document to workspace");
                return false;
            }

            Logger.LogInformation($"Received response from form after upload saving document. Response is {(savedDocument is not null ? "not null" : "null")}");

            // A null response without an exception also counts as a failed save, and is handled
            // after this block.
            if (savedDocument is not null)
            {
                Logger.LogInformation($"Document successfully saved, document id: {savedDocument.DocumentId}, viewer id: {savedDocument.ViewerId}");
                var documentOperationService = _documentOperationServiceFactory();
                // The captured document takes priority. Otherwise the current one from the
                // operation service is used, which may be null.
                var document = sourceDocument ?? documentOperationService?.GetDocument();

                if (document == null)
                {
                    Logger.LogInformation("Unable to adopt a new document - missing document object");
                    ShowErrorToast("Failed to add document to workspace");
                    return false;
                }

                // Anonymous object holding one context entry. SavedAt is in milliseconds since the
                // Unix epoch, UTC.
                var newDocumentContext = new
                {
                    Contexts = new[]
                    {
                        new
                        {
                            payload.ProjectId,
                            savedDocument.DocumentId,
                            savedDocument.ViewerId,
                            SavedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                        }
                    }
                };
                try
                {
                    // Writes the context under this root element name and namespace into the
                    // document's custom XML. A failure here returns false even though the upload
                    // has already succeeded.
                    CustomXmlHelper.AddContextToCustomXml(document, newDocumentContext, "MellatiaContextCollection", "http://elsa.ai/schemas/mellatia/context/2025");
                    Logger.LogInformation($"Added context to customXml for document {savedDocument.DocumentId} with project {payload.ProjectId} and viewer {savedDocument.ViewerId}");
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Failed to add context to customXml: {ExceptionType} - {ExceptionMessage}", ex.GetType().Name, ex.Message);
                    ShowErrorToast("Failed to add document to workspace");
                    return false;
                }

                // Runs before any toast, so the in-memory context is recorded whatever happens to
                // the notification.
                SetMellatiaSavedContextForWindows(document, payload.ProjectId, savedDocument.DocumentId, sourceHwnd);

                // Show toast notification to user about successful save.
                // Use the sourceHwnd directly to avoid stale refetch races.
                try
                {
                    Logger.LogInformation("Attempting to show toast for successful document save");

                    Microsoft.Office.Interop.Word.Window? activeWindow = null;

                    // When a source handle is given and TryShow reports delivery, the method
                    // returns true at once. Otherwise it falls back to the active window of the
                    // document's application.
                    if (sourceHwnd.HasValue && ToastService.ToastService.GetInstance().TryShow(new IntPtr(sourceHwnd.Value), "Document added to workspace", ToastKind.Success))
                    {
                        Logger.LogInformation($"Toast shown on source hWnd {sourceHwnd.Value}");
                        return true;
                    }

                    try
                    {
                        // HasActiveDocument guards TryGetActiveWindow, and any COM error while
                        // probing simply means no window.
                        if (document.Application != null && document.Application.HasActiveDocument())
                        {
                            activeWindow = new AppAdaptor.AppAdaptor(document.Application).TryGetActiveWindow();
                        }
                    }
                    catch
                    {
                        activeWindow = null;
                    }

                    Logger.LogInformation($"Active window for toast (after save): {(activeWindow != null ? "not null" : "null")}");

                    if (activeWindow != null)
                    {
                        Logger.LogInformation("Found active window, showing toast notification");
                        ToastService.ToastService.GetInstance().Show(activeWindow, "Document added to workspace", ToastKind.Success);
                        Logger.LogInformation("Toast notification shown successfully");
                    }
                    else
                    {
                        Logger.LogInformation("No active window found for toast, skipping notification");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogInformation($"Error showing toast notification: {ex.GetType().Name} - {ex.Message}");
                    Logger.LogInformation($"Exception stack trace: {ex.StackTrace}");
                    // Don't fail the save operation if toast fails
                }

                // Reached whether or not a toast was shown.
                return true;
            }

            Logger.LogInformation("No response document received from form, save failed");
            ShowErrorToast("Failed to add document to workspace");
            return false;
        }

        /// <summary>
        /// Waits for the hidden form as the save and update do, then has its page chunk the OOXML.
        /// A form that failed or was disposed throws here, which the chunk service reports.
        /// </summary>
        public async Task<ResponseDocumentChunkMessagePayload?> RequestDocumentChunk(RequestDocumentChunkMessagePayload payload)
        {
            // Uses ConfigureAwait(false); no Word COM call follows, so the continuation may run on
            // any thread.
            var form = _mellatiaHiddenForm ?? await _formReady.Task.ConfigureAwait(false);
            return await form.RequestDocumentChunk(payload).ConfigureAwait(false);
        }

        /// <summary>
        /// Best effort: errors are logged and swallowed, and no toast appears when the document or
        /// its active window can't be found. It looks up the current document through the factory,
        /// not a document the caller captured.
        /// </summary>
        private void ShowErrorToast(string message)
        {
            try
            {
                var document = _documentOperationServiceFactory()?.GetDocument();
                Window? activeWindow = null;
                try
                {
                    if (document?.Application != null && document.Application.HasActiveDocument())
                    {
                        activeWindow = new AppAdaptor.AppAdaptor(document.Application).TryGetActiveWindow();
                    }
                }
                catch
                {
                    activeWindow = null;
                }

                if (activeWindow != null)
                {
                    ToastService.ToastService.GetInstance().Show(activeWindow, message, ToastKind.Error);
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"Error showing error toast notification: {ex.GetType().Name} - {ex.Message}");
            }
        }

        private async Task<string?> TryGetDocxContentWithRetryAsync(Microsoft.Office.Interop.Word.Document? overrideDocument = null)
        {
            // Waits between tries, in ms. Attempt 1 fails, wait 150; attempt 2 fails, wait 350;
            // attempt 3 fails, wait 700; attempt 4 is the last and has no wait. That gives at most
            // 1200 ms of waiting in total.
            var tries = new[] { 150, 350, 700 };

            for (int attempt = 1; attempt <= 4; attempt++)
            {
                var content = TryGetDocxContent(attempt, overrideDocument);
                if (content != null)
                {
                    return content;
                }

                // Stops before indexing tries[3], which does not exist.
                if (attempt == 4)
                {
                    break;
                }

                var delayMs = tries[attempt - 1];
                Logger.LogInformation($"Will retry in {delayMs}ms (attempt {attempt + 1}/4)");
                await Task.Delay(delayMs).ConfigureAwait(true);
            }

            Logger.LogInformation("All docx extraction attempts failed");
            return null;
        }

        /// <summary>
        /// Single-attempt docx extraction. Returns null on any failure so the retry wrapper can decide
        /// whether to try again.
        /// Callers may pass an explicit document so background save can operate on a captured handle.
        /// </summary>
        private string? TryGetDocxContent(
            int attempt,
            Microsoft.Office.Interop.Word.Document? overrideDocument = null)
        {
            // Wrapper-passed handle wins: the captured document is the one we're trying to save,
            // and the active doc may have changed (e.g. window switch) between frames.
            if (overrideDocument != null)
            {
                // Only the captured handle is tried. If it yields nothing, null is returned so the
                // retry wrapper tries the same document again.
                return TryGetSavedDocxFromDocument(overrideDocument, "override", attempt);
            }

            // Without an override, the order is: the saved file on disk, then live OOXML converted
            // to docx. Only if fetching OOXML throws is the file on disk read, whatever its saved
            // state.
            var documentOperationService = _documentOperationServiceFactory();
            if (documentOperationService == null)
            {
                Logger.LogInformation($"[attempt {attempt}] No DocumentOperationService available");
                return null;
            }

            // Returns null without logging when the document is unsaved, its path can't be read,
            // or the file is not a readable docx-family file.
            var adaptedContent = TryGetSavedDocxContent(documentOperationService);
            if (adaptedContent != null)
            {
                Logger.LogInformation($"[attempt {attempt}] Using saved docx content from adapted document");
                return adaptedContent;
            }

            string docxContent;
            try
            {
                docxContent = documentOperationService.GetOOXML();
                Logger.LogInformation($"[attempt {attempt}] Using live WordprocessingML OOXML representation of adapted document (estimated {docxContent.Length} characters)");
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"[attempt {attempt}] Error getting WordprocessingML OOXML from adapted document: {ex.GetType().Name} - {ex.Message}");

                // Unlike TryGetSavedDocxContent, this ignores the Saved flag, so the content on
                // disk may lack unsaved edits.
                var portableDocxContent = TryGetDocxContentFromFilePath(documentOperationService);
                if (portableDocxContent != null)
                {
                    Logger.LogInformation($"[attempt {attempt}] Using restored portable docx content from adapted document");
                    return portableDocxContent;
                }

                Logger.LogInformation($"[attempt {attempt}] Unable to resolve current document content");
                return null;
            }

            // A conversion failure also returns null, which lets the retry wrapper try again.
            return TryConvertOOXMLToDocx(docxContent, "Live OOXML", attempt);
        }

        /// <summary>
        /// With Saved true, the file at FullName is read directly. If the document is unsaved or
        /// that read gives nothing, WordOpenXML is converted. An error in the first step is logged
        /// and the second step still runs.
        /// </summary>
        private string? TryGetSavedDocxFromDocument(Microsoft.Office.Interop.Word.Document document, string source, int attempt)
        {
            try
            {
                var saved = document.Saved;
                var fullName = document.FullName;
                Logger.LogInformation($"[attempt {attempt}] {source} document saved: {saved}, path: {fullName}");

                if (saved)
                {
                    var savedContent = TryReadSavedDocxContent(fullName);
                    if (savedContent != null)
                    {
                        Logger.LogInformation($"[attempt {attempt}] Using saved docx content from {source} document");
                        return savedContent;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"[attempt {attempt}] Error reading saved state of {source} document: {ex.GetType().Name} - {ex.Message}");
            }

            try
            {
                // WordOpenXML is Word's flat OPC form of the whole document, which
                // TryConvertOOXMLToDocx turns into a zipped package.
                var hydratedOoxml = document.WordOpenXML;
                Logger.LogInformation($"[attempt {attempt}] {source} WordOpenXML lifecycle: hydrated ~{hydratedOoxml.Length} chars");

                return TryConvertOOXMLToDocx(hydratedOoxml, $"{source} PKG WordOpenXML", attempt);
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"[attempt {attempt}] {source} WordOpenXML lifecycle probe failed before raw file probe: {ex.GetType().Name} - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Parses the flat OPC XML, builds a package from it in memory and returns the package
        /// bytes as base64. Any parse or packaging error gives null.
        /// </summary>
        private string? TryConvertOOXMLToDocx(string ooxml, string source, int attempt)
        {
            try
            {
                var xml = System.Xml.Linq.XDocument.Parse(ooxml);
                using (var docxStream = new System.IO.MemoryStream())
                {
                    using (var package = WordprocessingDocument.FromFlatOpcDocument(xml, docxStream, isEditable: true))
                    {
                        // Closing the package saves changes to the stream.
                    }

                    // GetBuffer avoids a copy, but the buffer may be longer than the data, so only
                    // Length bytes are encoded.
                    var docxContent = Convert.ToBase64String(docxStream.GetBuffer(), 0, (int)docxStream.Length);
                    Logger.LogInformation($"[attempt {attempt}] Using {source} representation converted to docx with estimated {docxStream.Length} bytes");
                    return docxContent;
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"[attempt {attempt}] Error converting {source} to docx representation of document: {ex.GetType().Name} - {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Static and silent: there is no logging, and every failure becomes null. Content comes
        /// from disk only when Word reports no unsaved changes.
        /// </summary>
        private static string? TryGetSavedDocxContent(IDocumentOperationService documentOperationService)
        {
            try
            {
                if (!documentOperationService.GetDocument().Saved)
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            string filePath;
            try
            {
                filePath = documentOperationService.GetDocumentFilePath();
            }
            catch
            {
                return null;
            }

            return TryReadSavedDocxContent(filePath);
        }

        /// <summary>
        /// Logs the path and any failure. Read failures inside TryReadSavedDocxContent come back as
        /// null, not as an exception.
        /// </summary>
        private string? TryGetDocxContentFromFilePath(IDocumentOperationService documentOperationService)
        {
            try
            {
                var filePath = documentOperationService.GetDocumentFilePath();
                Logger.LogInformation($"Trying saved docx content at path {filePath}");
                return TryReadSavedDocxContent(filePath);
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"Failed to read saved docx content: {ex.GetType().Name} - {ex.Message}");
                return null;
            }
        }

        // Read the on-disk docx without going through live Word COM.
        // Returns null if the file doesn't exist, is being written, or has an unexpected extension.
        private static string? TryReadSavedDocxContent(string? filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) return null;
            // The ! only satisfies the null checker; the check above has already ruled out null
            // and blank paths.
            var path = filePath!;
            if (!LooksLikeOpenXml(path)) return null;

            try
            {
                // FileShare: read/write/delete so Word or other writers can keep the file open while we read.
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    // Refuse to base64-encode a multi-GB doc into the WebView2 message — would OOM and stall the bridge.
                    if (stream.Length > int.MaxValue) return null;

                    // Sized from the length when the file was opened. The cast fits because
                    // lengths above int.MaxValue have already returned null.
                    var bytes = new byte[stream.Length];
                    var read = 0;
                    // Read can return fewer bytes than asked for, so it loops. A return of 0 means
                    // the file ended early, for example because it shrank while open, and then
                    // only the bytes read are encoded.
                    while (read < bytes.Length)
                    {
                        var n = stream.Read(bytes, read, bytes.Length - read);
                        if (n == 0) break;
                        read += n;
                    }
                    return Convert.ToBase64String(bytes, 0, read);
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts an existing file whose name ends in .docx, .docm, .dotx or .dotm in any letter
        /// case. For example, "a.DOCX" passes and "a.doc" does not.
        /// </summary>
        private static bool LooksLikeOpenXml(string filePath)
        {
            return File.Exists(filePath) &&
                (filePath.EndsWith(".docx", StringComparison.OrdinalIgnoreCase) ||
                filePath.EndsWith(".docm", StringComparison.OrdinalIgnoreCase) ||
                filePath.EndsWith(".dotx", StringComparison.OrdinalIgnoreCase) ||
                filePath.EndsWith(".dotm", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Double-checked: a fast exit without the lock when an instance exists, then a second
        /// check under the lock. Once an instance exists, arguments from later calls are ignored.
        /// </summary>
        public static void Instantiate(
            Func<IDocumentOperationService?> documentOperationServiceFactory,
            IMellatiaSavedContextService mellatiaSavedContextService,
            ITokenProvider tokenProvider,
            IMellatiaUserInfoService mellatiaUserInfoService)
        {
            if (_instance != null) return;

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new HiddenWebviewService(documentOperationServiceFactory, mellatiaSavedContextService, tokenProvider, mellatiaUserInfoService);
                }
                // Completes the ready task inside the lock. TrySetResult ignores repeat calls, so
                // a caller that loses the race changes nothing.
                _ready.TrySetResult(_instance);
            }
        }

        public static IHiddenWebviewService GetInstance()
        {
            // Throws before Instantiate has run and after the instance has been disposed.
            if (_instance == null) throw new InvalidOperationException("Service not initialised");
            return _instance;
        }

        /// <summary>
        /// Null before Instantiate and after disposal.
        /// </summary>
        public static IHiddenWebviewService? TryGetInstance() => _instance;

        public static Task<IHiddenWebviewService> GetInstanceAsync(CancellationToken token)
        {
            // The token cancels only this wait, not instance creation. _ready is read at call
            // time, so a wait started before a Dispose stays on the old source.
            return _ready.Task.WaitAsync(token);
        }

        public static async Task WaitUntilReadyAsync(CancellationToken token)
        {
            // The cast gives null for any other implementation, which then counts as ready without
            // waiting for a form.
            var service = await GetInstanceAsync(token).ConfigureAwait(false) as HiddenWebviewService;
            if (service != null)
            {
                // Also rethrows a failed form creation or a cancellation from Dispose.
                await service._formReady.Task.WaitAsync(token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Exceptions from handlers are logged and swallowed, so a subscriber cannot fail the
        /// update.
        /// </summary>
        private void RaiseUpdateDocumentCompleted(int docHwnd, string projectId, string documentId)
        {
            try
            {
                Logger.LogInformation($"Raising UpdateDocumentInMellatiaCompleted event - DocHWND: {docHwnd}, ProjectId: {projectId}, DocumentId: {documentId}");
                UpdateDocumentInMellatiaCompleted?.Invoke(docHwnd, projectId, documentId);
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"Error raising UpdateDocumentInMellatiaCompleted event: {ex.Message}");
            }
        }

        /// <summary>
        /// Same front half as SaveNewDocumentInMellatia, then asks the form to overwrite an
        /// existing document. On success it raises UpdateDocumentInMellatiaCompleted at most once
        /// and shows a toast. The result is the form's answer, even when no toast or event could be
        /// delivered.
        /// </summary>
        public async Task<bool> UpdateDocumentInMellatia(
            string projectId,
            string documentId,
            string documentName,
            Microsoft.Office.Interop.Word.Document? sourceDocument = null,
            int? sourceHwnd = null)
        {
            Logger.LogInformation($"UpdateDocumentInMellatia called for project {projectId} and document {documentId} and document name {documentName}, sourceHwnd: {sourceHwnd}");

            var docContent = await TryGetDocxContentWithRetryAsync(sourceDocument).ConfigureAwait(true);

            if (docContent == null)
            {
                Logger.LogInformation("Failed to get document content, aborting");
                ShowErrorToast("Failed to update document");
                return false;
            }

            MellatiaHiddenForm? form = _mellatiaHiddenForm;
            try
            {
                form ??= await _formReady.Task.ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"Error updating document in mellatia: {ex.GetType().Name} - {ex.Message}");
                ShowErrorToast("Failed to update document");
                return false;
            }

            var organizationId = _mellatiaUserInfoService.CurrentSelectedOrganization?.Id;
            if (string.IsNullOrEmpty(organizationId))
            {
                Logger.LogWarning("Cannot send document to mellatia - OrganizationId is null or empty");
                ShowErrorToast("Failed to update document");
                return false;
            }

            bool updateSucceeded = false;
            try
            {
                // Only ResponseSaveNewDocumentException is caught here; other exceptions reach the
                // caller.
                updateSucceeded = await form.UpdateDocument(
                    docContent,
                    organizationId,
                    projectId,
                    documentId,
                    Path.GetFileNameWithoutExtension(documentName));
            }
            catch (ResponseSaveNewDocumentException ex)
            {
                Logger.LogWarning("Form threw error when sending request to update existing document: {ExceptionType} - {ExceptionMessage}", ex.GetType().Name, ex.Message);
                ShowErrorToast("Failed to update document");
                return false;
            }

            Logger.LogInformation($"Received response from form after upload update of document: {updateSucceeded}");
            if (updateSucceeded)
            {
                // Records that the event has been raised, so the active-window fallback does not
                // raise it a second time.
                var capturedWindowHwnd = false;
                if (sourceHwnd.HasValue)
                {
                    // Raised with the source handle before the toast, so it fires even when toast
                    // delivery fails.
                    RaiseUpdateDocumentCompleted(sourceHwnd.Value, projectId, documentId);
                    capturedWindowHwnd = true;
                    if (ToastService.ToastService.GetInstance().TryShow(new IntPtr(sourceHwnd.Value), "Document Updated", ToastKind.Success))
                    {
                        Logger.LogInformation($"Document updated and toast shown on source hWnd {sourceHwnd.Value}");
                        return true;
                    }

                    Logger.LogInformation($"Toast delivery to source hWnd {sourceHwnd.Value} was not acknowledged, falling back to current active window");
                }

                // Fallback path: without a source handle, the event is raised only if an active
                // window is found, and it uses that window's handle.
                var document = _documentOperationServiceFactory()?.GetDocument();

                if (document != null)
                {
                    try
                    {
                        Window? activeWindow = null;
                        try
                        {
                            if (document?.Application != null && document.Application.HasActiveDocument())
                            {
                                activeWindow = new AppAdaptor.AppAdaptor(document.Application).TryGetActiveWindow();
                            }
                        }
                        catch
                        {
                            activeWindow = null;
                        }

                        if (activeWindow != null)
                        {
                            if (!capturedWindowHwnd)
                            {
                                RaiseUpdateDocumentCompleted(activeWindow.Hwnd, projectId, documentId);
                                capturedWindowHwnd = true;
                            }

                            ToastService.ToastService.GetInstance().Show(activeWindow, "Document Updated", ToastKind.Success);
                            Logger.LogInformation($"Document updated and toast shown on active window {activeWindow.Hwnd}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogInformation($"Error showing toast notification: {ex.Message}");
                    }
                }
            }
            return updateSucceeded;
        }

        /// <summary>
        /// Collects the handle of each of the document's windows, releasing every COM window and
        /// the collection along the way. It then records the project and document id for the
        /// handles that DocumentWindowScope returns.
        /// </summary>
        private void SetMellatiaSavedContextForWindows(Microsoft.Office.Interop.Word.Document document, string projectId, string documentId, int? sourceHwnd = null)
        {
            var windowHandles = new List<int>();
            Microsoft.Office.Interop.Word.Windows? windows = null;
            try
            {
                // If enumeration fails part way, the handles gathered so far are still used.
                windows = document.Windows;
                foreach (Window window in windows)
                {
                    try
                    {
                        windowHandles.Add(window.Hwnd);
                    }
                    finally
                    {
                        // Released in finally, so a failing Hwnd read still frees the window
                        // object.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(window);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogInformation($"Error enumerating document windows for saved mellatia context: {ex.Message}");
            }
            finally
            {
                if (windows != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(windows);
                }
            }

            var windowHwndsToWrite = DocumentWindowScope.GetWindowHwndsForDocumentScope(windowHandles, sourceHwnd);
            // An empty result ends the method without writing any context.
            if (windowHwndsToWrite.Count == 0)
            {
                Logger.LogInformation("No document windows found, skipping UpdateMellatiaSavedContext");
                return;
            }

            // Each window is written separately; a failure is logged and the remaining windows are
            // still written.
            foreach (var windowHwnd in windowHwndsToWrite)
            {
                try
                {
                    _mellatiaSavedContextService.SetMellatiaSavedContext(windowHwnd, projectId, documentId);
                    Logger.LogInformation($"Set saved mellatia context in-memory for source-document window {windowHwnd}");
                }
                catch (Exception ex)
                {
                    Logger.LogInformation($"Unable to set mellatia saved context for window {windowHwnd}: {ex.GetType().Name} - {ex.Message}");
                }
            }
        }
    }
}
