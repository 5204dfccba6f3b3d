/*
 * Hosts a notebook web page in a task-pane web view and answers its requests to pick local files
 * or folders. At construction, InitAsync runs InitializeAsync on the UI thread. It fetches a nonce
 * from the server service, injects the endpoint and nonce as window.initialData through a document
 * start script, and then navigates to one of two HTML files. Page messages reach MessageReceived,
 * which sends SELECT_FILES and SELECT_FOLDER to dialog helpers. Each helper echoes the request's
 * messageId in a *_RESPONSE message, with no result on cancel or failure. Disposing the form
 * cancels a pending nonce request.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.ElsaServer;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Windows.Forms;
using Elsa.Forms.Messages;

namespace Elsa.Forms.Notebook
{
    public sealed class NotebookForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Used only when the server service has no Endpoint.
        /// </summary>
        private const string LocalServerBaseUrl = "http://127.0.0.1:50051";
        private readonly ExceptionCatcher _exceptionCatcher;
        private readonly IElsaServerService _server;
        /// <summary>
        /// Its token bounds the nonce request; Dispose(bool) cancels it and then disposes it.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        private ILogger? _logger;
        
        // camelCase serialization settings for JSON response
        private static readonly JsonSerializerSettings CamelCaseSettings = new()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore
        };

        public NotebookForm(IElsaServerService server, ExceptionCatcher exceptionCatcher) : base(exceptionCatcher)
        {
            _server = server;
            _exceptionCatcher = exceptionCatcher;
            InitAsync();
        }

        /// <summary>
        /// Created on first use and cached in _logger afterwards.
        /// </summary>
        private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(NotebookForm));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Cancelling ends a pending nonce request; InitializeAsync then returns
                    // without navigating.
                    _cts.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // Already disposed
                }

                _cts.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void InitializeThis()
        {
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = nameof(NotebookForm);
            Text = "NotebookForm";
        }

        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = false;
            baseWebView.CreationProperties = null!;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        private async void InitAsync()
        {
            // Not awaited by the constructor; exceptions are left to the shared ExceptionCatcher.
            await _exceptionCatcher.RunAsync(nameof(InitAsync), InitializeAsync);
        }

        /// <summary>
        /// Send initial data (Endpoint, nonce).
        /// </summary>
        private async Task InitializeAsync()
        {
            // Off the UI thread, the method restarts InitAsync on the UI thread and returns.
            // Invoke comes back once that run reaches its first pending await.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => InitAsync()));
                return;
            }

            var endpoint = _server.Endpoint?.GetLeftPart(UriPartial.Authority) ?? LocalServerBaseUrl;

            string? nonce;
            try
            {
                // Waits at most 10 seconds. Cancellation ends initialization silently, while a
                // TimeoutException is logged and the page still loads with no nonce.
                nonce = await _server.GetDocSimilarityNonceAsync(
                    TimeSpan.FromSeconds(10),
                    _cts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (TimeoutException ex)
            {
                Logger?.LogWarning(ex, $"[{nameof(NotebookForm)}] Doc-similarity nonce request timed out.");
                nonce = null;
            }

            // The snake_case names already start in lowercase, so the camelCase resolver leaves
            // them as they are. NullValueHandling.Ignore drops auth_nonce_token when the nonce is
            // null.
            var initialData = new
            {
                first_api_base_url = endpoint,
                auth_nonce_token = nonce
            };

            var serialized = JsonConvert.SerializeObject(initialData, CamelCaseSettings);
            // Registered before NavigateTo is called below, so window.initialData is set up ahead
            // of the navigation that follows.
            RegisterDocumentStartScript($"window.initialData = {serialized};");

            // Select HTML and navigate based on MellatiaAuthentication flag
            var htmlFileName = FeatureConfiguration.MellatiaAuthentication
                ? "NotebookMellatiaIndex.html"
                : "NotebookIndex.html";
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var htmlPath = Path.Combine(baseDirectory, htmlFileName);

            // Dev environment: run from repository root, HTML file is in BaseForms folder
            if (!File.Exists(htmlPath))
            {
                // Fallback under BaseForms/BaseForms beside the base directory.
                htmlPath = Path.Combine(baseDirectory, "BaseForms", "BaseForms", htmlFileName);
            }

            // If neither location has the file, the error is logged and the web view stays
            // unnavigated.
            if (!File.Exists(htmlPath))
            {
                Logger?.LogError($"[{nameof(NotebookForm)}] Notebook HTML file not found. File={{File}}, Path={{Path}}", htmlFileName, htmlPath);
                return;
            }

            var html = File.ReadAllText(htmlPath);
            await NavigateTo(NavigationType.Html, html);
        }

        #region Message 수신/dispatch

        /// <summary>
        /// Only the type field is read here, through UpperCaseContractResolver. Malformed JSON is
        /// logged and dropped, and the raw string is passed on so each handler parses the fields it
        /// needs.
        /// </summary>
        public override void MessageReceived(string jsonString)
        {
            BaseMessageType message;
            try
            {
                message = JsonConvert.DeserializeObject<BaseMessageType>(
                    jsonString,
                    new JsonSerializerSettings
                    {
                        ContractResolver = new UpperCaseContractResolver(),
                        Formatting = Formatting.Indented
                    });
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, $"[{nameof(NotebookForm)}] Failed to deserialize message.");
                return;
            }

            if (message == null) return;

            // Compared against the enum member names, so only exactly SELECT_FILES or
            // SELECT_FOLDER get a reply; anything else is logged at debug level and ignored.
            switch (message.Type)
            {
                case nameof(FodMessageType.SELECT_FILES):
                    ReplyPickResult(jsonString);
                    break;

                case nameof(FodMessageType.SELECT_FOLDER):
                    ReplyFolderResult(jsonString);
                    break;

                default:
                    Logger?.LogDebug($"[{nameof(NotebookForm)}] unhandled message. type={{Type}}", message.Type);
                    break;
            }
        }
        #endregion

        #region 파일/폴더 선택 응답

        /// <summary>
        /// Camel-case resolver for reading the incoming envelope.
        /// </summary>
        private static readonly JsonSerializerSettings EnvelopeDeserializerSettings = new()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// If the envelope fails to parse, no reply is sent.
        /// </summary>
        private void ReplyPickResult(string incomingJson)
        {
            IdEnvelope? envelope;
            try
            {
                envelope = JsonConvert.DeserializeObject<IdEnvelope>(incomingJson, EnvelopeDeserializerSettings);
            }
            catch
            {
                return;
            }

            // A missing payload or messageId yields 0, and the reply then carries messageId 0.
            var messageId = envelope?.Payload?.MessageId ?? 0;

            // A local function, so the same code runs directly on the UI thread or queued by
            // BeginInvoke. Apart from the disposed check, each path ends by sending a reply.
            void ShowDialog()
            {
                try
                {
                    if (this.IsDisposed) return;

                    using var dialog = new OpenFileDialog
                    {
                        Title = "NotebookMellatia 분석에 추가할 파일 선택",
                        Filter = "PDF/Word/Excel (*.pdf;*.doc;*.docx;*.xls;*.xlsx)|*.pdf;*.doc;*.docx;*.xls;*.xlsx|All Files (*.*)|*.*",
                        Multiselect = true,
                        CheckFileExists = true,
                    };

                    DialogResult result;
                    try
                    {
                        // Modal with this form as owner; it blocks the UI thread until the dialog
                        // closes.
                        result = dialog.ShowDialog(this);
                    }
                    catch (Exception ex)
                    {
                        Logger?.LogWarning(ex, $"[{nameof(NotebookForm)}] OpenFileDialog.ShowDialog failed.");
                        SendPickResult(messageId, null);
                        return;
                    }

                    // A cancel and an empty selection both reply with no result rather than an
                    // empty array.
                    if (result != DialogResult.OK || dialog.FileNames.Length == 0)
                    {
                        // Cancel
                        SendPickResult(messageId, null);
                        return;
                    }

                    SendPickResult(messageId, dialog.FileNames);
                }
                catch (Exception ex)
                {
                    Logger?.LogWarning(ex, $"[{nameof(NotebookForm)}] ReplyPickResult failed.");
                    SendPickResult(messageId, null);
                }
            }

            // BeginInvoke queues the call and does not wait, so a caller on another thread returns
            // before the dialog opens.
            if (InvokeRequired)
                BeginInvoke(new Action(ShowDialog));
            else
                ShowDialog();
        }

        private void SendPickResult(int messageId, string[]? paths)
        {
            // Example: messageId 7 with one file gives
            // {"type":"SELECT_FILES_RESPONSE","payload":{"messageId":7,"result":["C:\\a.pdf"]}}.
            // With null paths, the result property is left out, because CamelCaseSettings ignores
            // nulls.
            var envelope = new
            {
                type = "SELECT_FILES_RESPONSE",
                payload = new
                {
                    messageId,
                    result = paths,
                }
            };
            var json = JsonConvert.SerializeObject(envelope, CamelCaseSettings);
            SendMessage(json);
        }

        /// <summary>
        /// Same flow as ReplyPickResult but with a FolderBrowserDialog; a failed parse sends
        /// nothing.
        /// </summary>
        private void ReplyFolderResult(string incomingJson)
        {
            IdEnvelope? envelope;
            try
            {
                envelope = JsonConvert.DeserializeObject<IdEnvelope>(incomingJson, EnvelopeDeserializerSettings);
            }
            catch
            {
                return;
            }

            var messageId = envelope?.Payload?.MessageId ?? 0;

            void ShowDialog()
            {
                try
                {
                    // A disposed form gets no dialog and no reply.
                    if (this.IsDisposed) return;

                    using var dialog = new FolderBrowserDialog
                    {
                        Description = "NotebookMellatia 분석에 포함할 폴더 선택",
                        ShowNewFolderButton = false,
                    };

                    DialogResult result;
                    try
                    {
                        result = dialog.ShowDialog(this);
                    }
                    catch (Exception ex)
                    {
                        Logger?.LogWarning(ex, $"[{nameof(NotebookForm)}] FolderBrowserDialog.ShowDialog failed.");
                        SendFolderResult(messageId, null);
                        return;
                    }

                    // An OK with an empty SelectedPath counts as a cancel.
                    if (result != DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath))
                    {
                        // Cancel
                        SendFolderResult(messageId, null);
                        return;
                    }

                    SendFolderResult(messageId, dialog.SelectedPath);
                }
                catch (Exception ex)
                {
                    Logger?.LogWarning(ex, $"[{nameof(NotebookForm)}] ReplyFolderResult failed.");
                    SendFolderResult(messageId, null);
                }
            }

            // Queued when called off the UI thread, as in ReplyPickResult.
            if (InvokeRequired)
                BeginInvoke(new Action(ShowDialog));
            else
                ShowDialog();
        }

        private void SendFolderResult(int messageId, string? path)
        {
            // Same envelope shape as SendPickResult, with a single path string; a null path is
            // left out of the payload.
            var envelope = new
            {
                type = "SELECT_FOLDER_RESPONSE",
                payload = new
                {
                    messageId,
                    result = path,
                }
            };
            var json = JsonConvert.SerializeObject(envelope, CamelCaseSettings);
            SendMessage(json);
        }
        #endregion
    }
}
