/*
 * Hosts a web view, hidden outside dev mode, that loads the front-end page at the configured
 * MellatiaBaseUrl plus "/hidden-form". The form trades JSON messages with that page to save,
 * update and chunk documents. Each outgoing request is sent by running a script that dispatches a
 * MessageEvent on the page's document. Each of the three document requests has its own lock and
 * its own TaskCompletionSource, replaced per request, and a 300-second timeout that cancels it.
 * MessageReceived routes replies by type: AlivePing completes aliveFlag, which each document
 * request awaits before sending; response messages complete the matching promise; token requests
 * are answered with the current tokens.
 */
using Elsa.Authentication.Cognito;
using Elsa.Configuration;
using Elsa.Extensions;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NeoSmart.AsyncLock;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;

namespace Elsa.Forms.MellatiaHiddenForm
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public class MellatiaHiddenForm : BaseWebViewForm.BaseWebViewForm
    {
        /// <summary>
        /// Optional; every use goes through ?. so logging is skipped when it is null.
        /// </summary>
        private readonly ILogger? logger;
        /// <summary>
        /// Source of the access, id and refresh tokens that UpdateToken sends to the page.
        /// </summary>
        private readonly ITokenProvider tokenProvider;
        private readonly IContainer? components;
        /// <summary>
        /// Set once by the first Dispose call; each public request checks it on entry and returns
        /// false or null instead of sending.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Its token bounds the wait on aliveFlag, so cancelling it in Dispose releases callers
        /// stuck before the page has pinged.
        /// </summary>
        private readonly CancellationTokenSource ctsDispose = new CancellationTokenSource();
        /// <summary>
        /// One lock per request kind, because each kind has a single promise field: a concurrent
        /// second request would replace the promise the first one awaits, and a response completes
        /// whichever promise is current.
        /// </summary>
        private readonly AsyncLock saveLock = new AsyncLock();
        private readonly AsyncLock updateLock = new AsyncLock();
        private readonly AsyncLock chunkLock = new AsyncLock();
        /// <summary>
        /// Completed by the first AlivePing and never reset, so later pings change nothing;
        /// cancelled on dispose.
        /// </summary>
        private readonly TaskCompletionSource<bool> aliveFlag = new TaskCompletionSource<bool>();
        /// <summary>
        /// These promises are replaced at the start of each request and completed by
        /// MessageReceived, or cancelled by the timeout or by Dispose.
        /// </summary>
        private TaskCompletionSource<ResponseSaveDocumentInMellatiaMessagePayload?> saveResponsePromise = new TaskCompletionSource<ResponseSaveDocumentInMellatiaMessagePayload?>();
        private TaskCompletionSource<bool> updateResponsePromise = new TaskCompletionSource<bool>();
        private TaskCompletionSource<ResponseDocumentChunkMessagePayload?> chunkResponsePromise = new TaskCompletionSource<ResponseDocumentChunkMessagePayload?>();
        /// <summary>
        /// Static catcher used by startup and message handling; inside the constructor the
        /// parameter with the same name hides it, and that parameter goes only to the base
        /// constructor.
        /// </summary>
        private static readonly ExceptionCatcher exceptionCatcher = new ExceptionCatcher();

        #region Constructor and basic functionality

        /// <summary>
        /// Targets Word through the base form and starts navigation at once without awaiting it,
        /// because StartupListeners is async void.
        /// </summary>
        public MellatiaHiddenForm(ExceptionCatcher exceptionCatcher, ITokenProvider tokenProvider) : base(exceptionCatcher, SupportedOffice.Word)
        {
            this.tokenProvider = tokenProvider;
            logger = ElsaLogger.Instance.CreateLogger(nameof(MellatiaHiddenForm));
            StartupListeners();
        }

        /// <summary>
        /// A repeat call skips the teardown and only forwards to the base; the whole body sits in a
        /// catch, so no exception leaves Dispose, including one from base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (isDisposed)
                {
                    base.Dispose(disposing);
                    return;
                } 
                isDisposed = true;
                // Cancel comes before Dispose so callers waiting on aliveFlag wake with an
                // OperationCanceledException before the source goes away.
                ctsDispose.Cancel();
                ctsDispose.Dispose();
                // TrySetCanceled leaves already-completed promises alone; callers still awaiting
                // one get a TaskCanceledException.
                aliveFlag.TrySetCanceled();
                saveResponsePromise.TrySetCanceled();
                updateResponsePromise.TrySetCanceled();
                chunkResponsePromise.TrySetCanceled();
                if (disposing && components != null)
                {
                    components.Dispose();
                }

                base.Dispose(disposing);
            }
            catch(Exception) {} // Swallow exception to prevent crash
        }

        #endregion

        #region Form initialization

        /// <summary>
        /// In dev mode the window is a visible, sizable 800x600 one, centred on screen; otherwise
        /// it is 1x1, minimized, with no control box and no taskbar entry. AutoScaleMode is set to
        /// Font and then to None in both branches, so None is what takes effect.
        /// </summary>
        protected override void InitializeThis()
        {
            AutoScaleDimensions = new SizeF(6.0f, 13.0f);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "MellatiaHiddenForm";
            if (FeatureConfiguration.IsDevMode)
            {
                Width = 800;
                Height = 600;
                FormBorderStyle = FormBorderStyle.Sizable;
                ShowInTaskbar = true;
                StartPosition = FormStartPosition.CenterScreen;
                TopMost = false;
                ControlBox = true;
                Text = "Da legare...";
                BackColor = Color.White;
                Padding = Padding.Empty;
                Margin = Padding.Empty;
                AutoScaleMode = AutoScaleMode.None;
                WindowState = FormWindowState.Normal;
            } 
            else
            {
                Width = 1;
                Height = 1;
                FormBorderStyle = FormBorderStyle.FixedSingle;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                TopMost = false;
                ControlBox = false;
                Text = "elsa-hidden-form";
                BackColor = Color.White;
                Padding = Padding.Empty;
                Margin = Padding.Empty;
                AutoScaleMode = AutoScaleMode.None;
                WindowState = FormWindowState.Minimized;
            }
        }

        protected override void InitializeWebView()
        {
            // 
            // baseWebView
            // 
            baseWebView.AllowExternalDrop = true;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            // Dock.Fill sizes and places the view over the whole client area, so the Location set
            // above has no effect once docked.
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        #endregion

        #region Startup

        /// <summary>
        /// Load the react app in the hidden web view
        /// </summary>
        private async void StartupListeners()
        {
            // Any exception from navigation is handled by the shared catcher rather than escaping
            // this async void method.
            await exceptionCatcher.RunAsync("Hidden form startup", NavigateToFrontEnd, true, false);
        }

        private async Task NavigateToFrontEnd()
        {
            // Off the UI thread, Invoke blocks while StartupListeners runs again on the UI thread,
            // where InvokeRequired is false and navigation goes ahead; this call then returns
            // without navigating.
            if (InvokeRequired)
            {
                Invoke(new Action(StartupListenersOnUiThread));
                return;
            }

            // Read from the application config; when it is missing or empty nothing is loaded,
            // aliveFlag never completes, and document requests wait until the form is disposed.
            var baseUrl = ConfigurationManager.AppSettings["MellatiaBaseUrl"];
            if (string.IsNullOrEmpty(baseUrl))
            {
                logger?.LogError("The front end base url is not configured");
                return;
            }

            // TrimEnd strips every trailing slash, so "x" and "x//" both give "x/hidden-form".
            var url = baseUrl.TrimEnd('/') + "/hidden-form";
            await NavigateTo(NavigationType.URL, url, false);
        }

        private void StartupListenersOnUiThread()
        {
            StartupListeners();
        }

        /// <summary>
        /// Registered on each timeout token; it cancels whichever update promise is current when
        /// the timer fires.
        /// </summary>
        private void CancelUpdate()
        {
            updateResponsePromise.TrySetCanceled();
        }

        private void CancelSave()
        {
            saveResponsePromise.TrySetCanceled();
        }

        #endregion

        #region Message interface I'm sending out to the environment

        /// <summary>
        /// Send token to the react app
        /// </summary>
        private void UpdateToken(int? messageId)
        {
            // With no token info nothing is sent, so the page's request gets no reply.
            var tokenInfo = tokenProvider.GetAuthTokenInfo();
            
            if (tokenInfo is null)
            {
                return;
            }

            var payload = new
            {
                access_token = tokenInfo.AccessToken,
                id_token = tokenInfo.IdToken,
                refresh_token = tokenInfo.RefreshToken,
            };

            // message_id carries back the id taken from the page's RequestToken message.
            var r = new
            {
                type = MessageTypes.RequestToken,
                message_id = messageId,
                payload
            };

            string json = JsonConvert.SerializeObject(r, SharedJsonSerializerSettings.CamelCaseIndented);
            logger?.LogInformation("Sending updated token");
            // The serialized JSON is embedded as a JavaScript object literal, and the page gets it
            // as the data of a message event raised on document.
            ExecuteScript($"document.dispatchEvent(new MessageEvent('message', {{ data: {json}}}))");
        }

        /// <summary>
        /// Request the react app to update a document
        /// </summary>
        public async Task<bool> UpdateDocument(string docx, string organizationId, string projectId, string documentId, string filename)
        {
            // False here cannot be told apart from a page that answers with a false payload.
            if (isDisposed)
            {
                return false;
            }

            logger?.LogInformation("Update document requested");

            // The lock stays held until the method returns, covering the wait for the response and
            // not just the send.
            using var u = await updateLock.LockAsync();
            
            // The token is read only after the isDisposed check, while the source is still live.
            var ct = ctsDispose.Token;

            // Wait until the first react app shows
            // That is, the function returns immediately if the task is cancelled
            await aliveFlag.Task.WaitAsync(ct);
            
            // Create a new task
            updateResponsePromise = new TaskCompletionSource<bool>();

            // The anonymous object's property names give the JSON field names, such as
            // organization_id and document_id.
            var requestUpdateDocument = new
            {
                type = MessageTypes.RequestUpdateDocument,
                payload = new
                {
                    docx,
                    organization_id = organizationId,
                    project_id = projectId,
                    document_id = documentId,
                    filename,
                }
            };

            var json = JsonConvert.SerializeObject(requestUpdateDocument, SharedJsonSerializerSettings.CamelCaseIndented);
            logger?.LogInformation("Sending UPDATE REQUEST");
            ExecuteScript($"document.dispatchEvent(new MessageEvent('message', {{ data: {json}}}))");

            // Setup a 300s timeout that fails the task 
            var ctsConnect = new CancellationTokenSource(TimeSpan.FromSeconds(300));

            // After 300 s CancelUpdate cancels the promise and the await throws
            // TaskCanceledException to the caller; disposing the source in finally stops the timer
            // once a reply arrives first.
            try
            {
                // Awaits a successful return
                ctsConnect.Token.Register(CancelUpdate);
                logger?.LogInformation("Waiting for UPDATE RESPONSE");
                // True unless the page answers with a boolean false payload; an error response
                // makes this await throw the factory-built exception.
                return await updateResponsePromise.Task;
            }
            finally
            {
                ctsConnect.Dispose();
            }
        }

        /// <summary>
        /// Save a copy of the document in the backend
        /// </summary>
        public async Task<ResponseSaveDocumentInMellatiaMessagePayload?> SaveNewDocument(string docx, string organizationId, string projectId, string filename)
        {
            // Null is also the result when the page answers without both an id and a filename.
            if (isDisposed)
            {
                return null;
            }

            logger?.LogInformation("Save document requested");

            // Held through the whole round trip, so save requests run one at a time.
            using var u = await saveLock.LockAsync();
            
            var ct = ctsDispose.Token;

            // Wait until the first react app shows
            // That is, the function returns immediately if the task is cancelled
            await aliveFlag.Task.WaitAsync(ct);
            
            // Create a new task
            saveResponsePromise = new TaskCompletionSource<ResponseSaveDocumentInMellatiaMessagePayload?>();

            // Send a copy of the document
            var messageToElsaPortUI = new
            {
                type = MessageTypes.RequestSaveDocument,
                payload = new
                {
                    docx,
                    organization_id = organizationId,
                    project_id = projectId,
                    filename,
                }
            };

            var json = JsonConvert.SerializeObject(messageToElsaPortUI, SharedJsonSerializerSettings.CamelCaseIndented);
            
            ExecuteScript($"document.dispatchEvent(new MessageEvent('message', {{ data: {json}}}))");
            logger?.LogInformation($"Sending SAVE REQUEST");

            // Setup a 300s timeout that fails the task 
            var ctsConnect = new CancellationTokenSource(TimeSpan.FromSeconds(300));

            try
            {
                // Awaits a successful return
                ctsConnect.Token.Register(CancelSave);
                // Throws the exception built from an error response, or TaskCanceledException on
                // timeout or dispose.
                var responsePayload = await saveResponsePromise.Task;
                logger?.LogInformation($"Received SAVE RESPONSE");
                return responsePayload;
            }
            finally
            {
                ctsConnect.Dispose();
            }
        }

        /// <summary>
        /// Request the react app to split a document's OOXML into chunks
        /// </summary>
        public async Task<ResponseDocumentChunkMessagePayload?> RequestDocumentChunk(RequestDocumentChunkMessagePayload payload)
        {
            if (isDisposed)
            {
                return null;
            }

            // One request at a time, as for the save and the update: a response completes the
            // current promise.
            using var u = await chunkLock.LockAsync();
            // A dispose during this wait ends the call with an OperationCanceledException.
            await aliveFlag.Task.WaitAsync(ctsDispose.Token);
            chunkResponsePromise = new TaskCompletionSource<ResponseDocumentChunkMessagePayload?>();

            // The request object pairs the caller's payload with the RequestDocumentChunk type.
            var json = JsonConvert.SerializeObject(new RequestDocumentChunkMessage(payload, MessageTypes.RequestDocumentChunk), SharedJsonSerializerSettings.CamelCaseIndented);
            ExecuteScript($"document.dispatchEvent(new MessageEvent('message', {{ data: {json}}}))");

            // The same 300s timeout as the save and the update.
            using var ctsConnect = new CancellationTokenSource(TimeSpan.FromSeconds(300));
            // The lambda reads the field when the timer fires, cancelling the promise that is
            // current at that time.
            ctsConnect.Token.Register(() => chunkResponsePromise.TrySetCanceled());
            // The using on ctsConnect disposes it after this await completes, stopping the timer.
            return await chunkResponsePromise.Task;
        }

        #endregion

        #region Message interface I'm receiving from the environment

        public override void MessageReceived(string jsonString)
        {
            // Only Type is needed here to choose the branch; the specific message class is read
            // again from the same string below. A JSON null yields null and is ignored.
            var obj = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);
            if (obj is null)
            {
                return;
            }

            // The handling runs in the background through the catcher, so this method returns
            // before the promises are completed.
            exceptionCatcher.RunAsyncInBackground("Message received elaboration", async () =>
            {

                logger?.LogInformation($"{obj.Type} message received");

                // This message is received only once, by the 1st react app
                if (obj.Type == MessageTypes.AlivePing)
                {
                    logger?.LogInformation($"The 1st react app js fully alive");
                    // TrySetResult makes repeated pings harmless.
                    aliveFlag.TrySetResult(true);
                }

                // Resetting token
                else if (obj.Type == MessageTypes.RequestToken)
                {
                    // Get request token, from the message
                    var requestMessage = JsonConvert.DeserializeObject<RequestTokenMessage>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);
                    // Without a message id there is nothing to echo back, so no token is sent.
                    var messageId = requestMessage?.Payload?.MessageId;
                    if (!messageId.HasValue)
                    {
                        return;
                    }
                    UpdateToken(messageId);
                }
                
                // Receiving save result
                else if (obj.Type == MessageTypes.ResponseSaveDocument)
                {
                    // Deserialize to the message format and read the error
                    var responseMessage = JsonConvert.DeserializeObject<ResponseSaveDocumentInMellatiaMessage>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);

                    // An error response rejects the pending save with an exception that the
                    // factory builds from the error type, message and raw payload JSON.
                    if ((responseMessage != null) && (responseMessage.HasError == true))
                    {
                        string? errorType = responseMessage.Error?.Type;
                        string? errorMessage = responseMessage.Error?.Message;
                        string? errorPayload = GetErrorPayload(jsonString);

                        logger?.LogWarning("Received error from MellatiaFrontEnd: errorType={ErrorType}, errorMessage={ErrorMessage}, errorPayload={ErrorPayload}", errorType, errorMessage, errorPayload);
                        
                        Exception exception = ResponseSaveNewDocumentErrorFactory.Create(errorType, errorMessage, errorPayload);
                        saveResponsePromise.TrySetException(exception);
                        return;
                    }
                    
                    // Deserialize to the payload message
                    ResponseSaveDocumentInMellatiaMessagePayload? responsePayload = null;
                    
                    // The payload is used only when it is a JSON object; for example
                    // {"id":"a","filename":"b.docx"} yields a payload, while a missing key, a
                    // non-object payload or no payload completes the save with null rather than an
                    // error.
                    if (responseMessage?.Payload != null && responseMessage.Payload.Type == JTokenType.Object)
                    {
                        var payloadObject = (JObject)responseMessage.Payload;

                        // Value<string> returns null when the key is absent.
                        var id = payloadObject.Value<string>("id");
                        var filename = payloadObject.Value<string>("filename");
                        
                        // Avoid messages with no id and no filename
                        if (id != null && filename != null)
                        {
                            responsePayload = new ResponseSaveDocumentInMellatiaMessagePayload(id, filename);
                        }
                    }

                    logger?.LogInformation($"Completed document received ID={responsePayload?.DocumentId}");
                    // TrySetResult ignores a reply after the promise has already been completed,
                    // for example by a timeout.
                    saveResponsePromise.TrySetResult(responsePayload);
                }
                
                // Receiving update result
                else if (obj.Type == MessageTypes.ResponseUpdateDocument)
                {
                    // Deserialize to the message format and read the error
                    var responseMessage = JsonConvert.DeserializeObject<ResponseUpdateDocumentInMellatiaMessage>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);

                    // As for saves, an error rejects the pending update with a factory-built
                    // exception, which UpdateDocument's await rethrows.
                    if ((responseMessage is not null) && (responseMessage.HasError == true))
                    {
                        string? errorType = responseMessage.Error?.Type;
                        string? errorMessage = responseMessage.Error?.Message;
                        string? errorPayload = GetErrorPayload(jsonString);

                        logger?.LogWarning("Received error from MellatiaFrontEnd: errorType={ErrorType}, errorMessage={ErrorMessage}, errorPayload={ErrorPayload}", errorType, errorMessage, errorPayload);

                        Exception exception = ResponseUpdateDocumentErrorFactory.Create(errorType, errorMessage, errorPayload);
                        updateResponsePromise.TrySetException(exception);
                        return;
                    }
                    
                    // Missing an error, default the update result to success
                    logger?.LogInformation($"Completed update result success");
                    // A missing or non-boolean payload counts as success; only a boolean payload,
                    // for example false, overrides it.
                    var result = true;
                    
                    // Deserialize to the payload message
                    if (responseMessage?.Payload != null && responseMessage.Payload.Type == JTokenType.Boolean)
                    {
                        result = responseMessage.Payload.Value<bool>();
                    }
                    
                    updateResponsePromise.TrySetResult(result);
                }
                // Receiving chunks
                else if (obj.Type == MessageTypes.ResponseDocumentChunk)
                {
                    var responseMessage = JsonConvert.DeserializeObject<ResponseDocumentChunkMessage>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);
                    // A missing payload completes the chunk request with null.
                    chunkResponsePromise.TrySetResult(responseMessage?.Payload);
                }
                else
                {
                    // Unknown types are only logged; no promise is touched.
                    logger?.LogInformation("Unmanaged event received [{MessageType}]", obj.Type);
                }

                // The handler makes no other await, so this keeps the lambda a valid async
                // delegate.
                await Task.CompletedTask;

            }, trace: false);
        }

        /// <summary>
        /// Returns the raw "payload" field, compacted, for error reporting; the JObject lookup is
        /// case-sensitive, so only the lowercase key is found.
        /// </summary>
        private static string? GetErrorPayload(string messageJson)
        {
            try
            {
                var messageObject = JObject.Parse(messageJson);
                var payload = messageObject["payload"];

                // A missing key and an explicit JSON null both give null.
                if (payload is null || payload.Type == JTokenType.Null)
                {
                    return null;
                }

                // Formatting.None gives one line, for example {"a":1} from a payload spread over
                // several lines.
                return payload.ToString(Formatting.None);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        #endregion
    }
}
