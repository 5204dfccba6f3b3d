/*
 * Hosts a local web page in a task-pane web view and connects that page's JSON messages to local
 * services: a similarity-search client reached through the server endpoint, the active document,
 * Box token and credential stores, shell launching and a folder picker. MessageReceived reads only
 * the message Type and passes the raw JSON to one handler, which deserializes its own request
 * shape, does the work and replies with an envelope of type, messageId and a payload whose status
 * is ok or error. Handlers share a lazily built HttpClient and Box HTTP service, each behind its
 * own lock, plus one cancellation source that Dispose cancels so pending calls end without a
 * reply. Construction starts loading the page at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.BoxIntegrationService;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.ElsaServer;
using Elsa.Services.SimilaritySearch;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net.Http;
using Resources = Elsa.Core.Resources;

namespace Elsa.Forms.SimilaritySearchForm
{
    /// <summary>
    /// Relies on the inherited baseWebView, NavigateTo and SendMessage members to render the page
    /// and post every reply back to it.
    /// </summary>
    public class SimilaritySearchForm : TaskPaneWebViewForm
    {
        // Cap for the plain-text document body sent with similar-document searches.
        private const int DocumentTextMaxChars = 200_000;
        /// <summary>
        /// Invoked afresh on each similar-documents request, so the text read belongs to whatever
        /// document the resolver returns at that moment; a null resolver or null result yields a
        /// DocumentUnavailable error reply.
        /// </summary>
        private readonly Func<IDocumentOperationService>? _documentOperationServiceResolver;
        private readonly ExceptionCatcher _exceptionCatcher;
        /// <summary>
        /// Sent to the page by OnInit; null or empty means no parameters message is sent at all.
        /// </summary>
        private readonly string? _initialQuery;
        private readonly IMessageDispatcher _messageDispatcher;
        private readonly BoxCredentialsStorage _boxCredentialsStorage = new();
        /// <summary>
        /// Taken both when the Box service is lazily created and when Dispose releases it, so those
        /// two steps cannot overlap.
        /// </summary>
        private readonly object _boxHttpServiceSyncRoot = new();
        private readonly BoxTokenStorage _boxTokenStorage = new();
        /// <summary>
        /// Its token is passed to the upstream calls the handlers make; Dispose cancels it, and
        /// each handler treats the resulting cancellation as a quiet exit that sends nothing.
        /// </summary>
        private readonly CancellationTokenSource _formHostCts = new();
        /// <summary>
        /// Guards creation and disposal of _sidecarHttpClient, which one handler may request while
        /// another is running.
        /// </summary>
        private readonly object _httpClientSyncRoot = new();
        private readonly FormSettings _settings;
        private readonly UserId.UserId _userId;
        private readonly IElsaServerService _elsaServerService;
        /// <summary>
        /// Built on first use by GetBoxIntegrationHttpService and released in Dispose.
        /// </summary>
        private BoxIntegrationHttpService? _boxIntegrationHttpService;
        private ILogger? _logger;
        /// <summary>
        /// One instance is shared by every SimilaritySearchClient this form creates; it is built on
        /// first use and released in Dispose.
        /// </summary>
        private HttpClient? _sidecarHttpClient;
        /// <summary>
        /// Used when serializing outgoing anonymous reply objects, so null members such as a
        /// missing message or path are left out of the JSON.
        /// </summary>
        private static readonly JsonSerializerSettings CamelCasePropertyNamesIgnoreNullSerializationSettings =
            SharedJsonSerializerSettings.CamelCasePropertyNamesIgnoreNull;

        /// <summary>
        /// Used to deserialize incoming requests and is the same settings object for every
        /// handler's request type.
        /// </summary>
        private static readonly JsonSerializerSettings CamelCasePropertyNamesSerializationSettings =
            SharedJsonSerializerSettings.CamelCasePropertyNames;

        /// <summary>
        /// Stores the dependencies and immediately starts loading the page; because Initialize is
        /// async void, the constructor returns before loading finishes.
        /// </summary>
        public SimilaritySearchForm(UserId.UserId userId,
            IElsaServerService server,
            FormSettings settings,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            string? initialQuery,
            Func<IDocumentOperationService>? documentOperationServiceResolver) : base(exceptionCatcher)
        {
            _userId = userId;
            _elsaServerService = server;
            _settings = settings;
            _exceptionCatcher = exceptionCatcher;
            _messageDispatcher = messageDispatcher;
            _initialQuery = initialQuery;
            _documentOperationServiceResolver = documentOperationServiceResolver;
            Initialize();
        }

        /// <summary>
        /// Created on first access; it is nullable, so every log call uses the null-conditional
        /// operator.
        /// </summary>
        private ILogger? Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(SimilaritySearchForm));

        /// <summary>
        /// Cancels pending work first so awaited upstream calls stop, then disposes the
        /// cancellation source and the shared HTTP objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // A second Dispose(true) would call Cancel on an already disposed source,
                    // which throws ObjectDisposedException; that case is swallowed here.
                    _formHostCts.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
                _formHostCts.Dispose();

                // Nulling the field under the lock means a later GetOrCreateSidecarHttpClient
                // builds a new client instead of returning the disposed one.
                lock (_httpClientSyncRoot)
                {
                    _sidecarHttpClient?.Dispose();
                    _sidecarHttpClient = null;
                }

                lock (_boxHttpServiceSyncRoot)
                {
                    _boxIntegrationHttpService?.Dispose();
                    _boxIntegrationHttpService = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets font-based auto scaling and the form's name and caption.
        /// </summary>
        protected override void InitializeThis()
        {
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "SimilaritySearchForm";
            Text = "SimilaritySearchForm";
        }

        /// <summary>
        /// Makes the web view fill the pane with a white default background, normal zoom, and
        /// accept items dropped onto it from outside.
        /// </summary>
        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = true;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = System.Drawing.Color.White;
            baseWebView.Location = new System.Drawing.Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        /// <summary>
        /// Entry point called from the constructor and, when marshalled, from OpenDefaultPage;
        /// failures in loading the page are routed through the shared exception catcher.
        /// </summary>
        private async void Initialize()
        {
            await _exceptionCatcher.RunAsync("Initialize", OpenDefaultPage, true);
        }

        private async Task OpenDefaultPage()
        {
            // Off the UI thread the whole load is restarted on the UI thread through Initialize,
            // and this call returns without waiting for it, so the file read and navigation always
            // run on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new Action(Initialize));
                return;
            }

            // The feature flag chooses between two bundled HTML resources; only the file name
            // differs, the lookup that follows is the same.
            var htmlFileName = FeatureConfiguration.MellatiaAuthentication
                ? Resources.Resources.UiQuery_LAW_GUE_html
                : Resources.Resources.UiQuery_html;
            var appDirPath = AppDomain.CurrentDomain.BaseDirectory;
            var filePath = Path.Combine(appDirPath, htmlFileName);
            // Looks first in the application base directory, then in a nested folder built from
            // the app name and Outlook app name constants.
            if (!File.Exists(filePath))
            {
                filePath = Path.Combine(appDirPath, Constants.AppNamePascal, Constants.OutlookAppName, htmlFileName);
            }

            // If neither location has the file, the error is logged and the pane stays without
            // content; no exception is raised.
            if (!File.Exists(filePath))
            {
                Logger?.LogError("{FileName} could not be found in the app directory. Full path : {FullFilePath}", htmlFileName, filePath);
                return;
            }
            var html = File.ReadAllText(filePath);

            // The HTML is loaded as a string after an init script carrying the user id and
            // settings has been injected into it.
            await NavigateTo(NavigationType.Html, _injectInitScript(_userId, html, _settings), false);
        }

        /// <summary>
        /// Deserializes only to read Type; malformed JSON is logged and dropped, and a null result
        /// or an unknown Type is ignored with no reply, since no messageId can be trusted.
        /// </summary>
        public override void MessageReceived(string jsonString)
        {
            BaseMessageType? baseMessage;
            try
            {
                baseMessage = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, SharedJsonSerializerSettings.UpperCaseIndented);
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Failed to deserialize WebView2 message");
                return;
            }
            if (baseMessage == null)
            {
                return;
            }

            // Each handler gets the original JSON string and parses its own request type.
            // Task-returning handlers are not awaited here, so this method returns at their first
            // await and each handler must catch its own failures.
            switch (baseMessage.Type)
            {
                case "INIT":
                    OnInit();
                    break;
                case "OPEN_IN_APP":
                    OnOpenInApp(jsonString);
                    break;
                case "RUN_SEARCH":
                    OnRunSearch(jsonString);
                    break;
                case "SAVE_CONFIG":
                    OnSaveConfig(jsonString);
                    break;
                case "GET_CONFIG":
                    OnGetConfig(jsonString);
                    break;
                case "SEARCH_SIMILAR_DOCS":
                    OnSearchSimilarDocs(jsonString);
                    break;
                case "RUN_INDEX_NOW":
                    OnRunIndexNow(jsonString);
                    break;
                case "GET_STATUS":
                    OnGetStatus(jsonString);
                    break;
                case "WIPE_INDEX":
                    OnWipeIndex(jsonString);
                    break;
                case "POLL_JOB":
                    OnPollJob(jsonString);
                    break;
                case "BOX_GET_ACCESS_TOKEN":
                    OnBoxGetAccessToken(jsonString);
                    break;
                case "BOX_LIST_FOLDER":
                    OnBoxListFolder(jsonString);
                    break;
                case "BOX_GET_AUTH_STATUS":
                    OnBoxGetAuthStatus(jsonString);
                    break;
                case "PICK_FOLDER":
                    OnPickFolder(jsonString);
                    break;
                case "OPEN_IN_BOX":
                    OnOpenInBox(jsonString);
                    break;
            }
        }

        /// <summary>
        /// Opens a local file chosen by the page with its default program, after checking the path
        /// through PathSafety; rejected or unreadable requests are only logged and never answered.
        /// </summary>
        private void OnOpenInApp(string jsonString)
        {
            OpenInAppRequest? p;
            try
            {
                p = JsonConvert.DeserializeObject<OpenInAppRequest>(jsonString, CamelCasePropertyNamesSerializationSettings);
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "OPEN_IN_APP: payload deserialization failed");
                return;
            }

            var path = p?.Payload?.SourcePath;
            if (!PathSafety.TryValidateSourcePath(path, out var safeError))
            {
                Logger?.LogWarning("OPEN_IN_APP: rejected path ({Reason}) raw={Path}", safeError, path ?? "(empty)");
                return;
            }

            // Safe to assert non-null here because TryValidateSourcePath returned true for this
            // value.
            var pathUsed = path!;
            // The launch runs on a thread-pool thread so the message handler does not block while
            // the shell starts the program.
            Task.Run(() =>
            {
                try
                {
                    // Rechecked inside the task because the file can be removed between validation
                    // and launch.
                    if (!File.Exists(pathUsed))
                    {
                        Logger?.LogWarning("OPEN_IN_APP: file no longer exists at {Path}", pathUsed);
                        return;
                    }
                    Process.Start(new ProcessStartInfo(pathUsed) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Logger?.LogWarning(ex, "OPEN_IN_APP: shell open failed");
                }
            });
        }

        /// <summary>
        /// Matches a direct OperationCanceledException or an AggregateException wrapping one.
        /// TaskCanceledException derives from OperationCanceledException, so an HttpClient timeout
        /// also matches and its handler sends no reply.
        /// </summary>
        private static bool IsCancellation(Exception ex)
        {
            return ex is OperationCanceledException
                || (ex is AggregateException aggregate && aggregate.InnerException is OperationCanceledException);
        }

        /// <summary>
        /// A request without a payload gets no reply, since there is no messageId to answer to; a
        /// null query is sent as an empty string.
        /// </summary>
        private async Task OnRunSearch(string jsonString)
        {
            SearchRequest? p;
            try { p = JsonConvert.DeserializeObject<SearchRequest>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch (Exception ex) { Logger?.LogWarning(ex, "RUN_SEARCH deserialize threw"); return; }
            if (p?.Payload == null) return;

            var messageId = p.Payload.MessageId;
            var query = p.Payload.Query ?? string.Empty;
            // Non-positive limits fall back to 10: a Limit of 0 or -3 becomes 10, while 25 stays
            // 25.
            var limit = p.Payload.Limit > 0 ? p.Payload.Limit : 10;

            try
            {
                var client = await CreateSimilaritySearchClientAsync();
                // A null client means the server has no endpoint; the page then receives a
                // SidecarUnavailable error for this messageId.
                if (client == null) { SendSearchErrorResponse(messageId, IpcMessageTypes.SidecarUnavailable); return; }
                var responseJson = await client.SearchAsync(query, limit, _formHostCts.Token);
                SendRaSearchResponse(messageId, responseJson);
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "RUN_SEARCH: transport failure");
                // Transport or nonce failures send the exception message itself as the error text.
                SendSearchErrorResponse(messageId, ex.Message);
            }
        }

        /// <summary>
        /// Reads the document on the calling thread, then hands the network part to
        /// SearchSimilarDocsAsync without awaiting it. A missing payload still gets replies under
        /// messageId 0.
        /// </summary>
        private void OnSearchSimilarDocs(string jsonString)
        {
            FindSimilarDocsRequest? req;
            try { req = JsonConvert.DeserializeObject<FindSimilarDocsRequest>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch (Exception ex) { Logger?.LogWarning(ex, "SEARCH_SIMILAR_DOCS deserialize threw"); return; }
            var messageId = req?.Payload?.MessageId ?? 0;
            // Same fallback as RUN_SEARCH: a missing payload or a limit of 0 or less gives 10.
            var limit = req?.Payload == null || req.Payload.Limit <= 0 ? 10 : req.Payload.Limit;
            string? excludePathLocal = null;
            string documentText;
            try
            {
                var op = _documentOperationServiceResolver?.Invoke();
                if (op == null) { SendErrorResponse(IpcMessageTypes.SimilarResult, messageId, IpcMessageTypes.DocumentUnavailable); return; }
                documentText = op.GetDocumentText();
                // The document's full path is sent so upstream can leave the document itself out
                // of the results; if reading it fails the search still runs with no exclusion.
                try { excludePathLocal = op.GetDocument().FullName; }
                catch (Exception ex) { Logger?.LogDebug(ex, "SEARCH_SIMILAR_DOCS: could not read path"); }
            }
            catch (Exception ex) { Logger?.LogWarning(ex, "SEARCH_SIMILAR_DOCS: body read failed"); SendErrorResponse(IpcMessageTypes.SimilarResult, messageId, IpcMessageTypes.CannotReadDocument); return; }
            // Whitespace-only text is answered with DocumentEmpty instead of being searched.
            if (string.IsNullOrWhiteSpace(documentText)) { SendErrorResponse(IpcMessageTypes.SimilarResult, messageId, IpcMessageTypes.DocumentEmpty); return; }
            // Keeps only the first DocumentTextMaxChars characters: a 250,000-character body is
            // sent as its first 200,000.
            if (documentText.Length > DocumentTextMaxChars) documentText = documentText.Substring(0, DocumentTextMaxChars);
            // The discarded task is not observed, so SearchSimilarDocsAsync reports its own
            // failures to the page.
            _ = SearchSimilarDocsAsync(messageId, documentText, excludePathLocal, limit);
        }

        /// <summary>
        /// Fetches a nonce-bound client, sends the text, and rebuilds the reply from the upstream
        /// results and embeddingMode fields only, tagged as SimilarResult with status ok.
        /// </summary>
        private async Task SearchSimilarDocsAsync(int messageId, string documentText, string? excludePath, int limit)
        {
            try
            {
                var client = await CreateSimilaritySearchClientAsync();
                if (client == null) { SendErrorResponse(IpcMessageTypes.SimilarResult, messageId, IpcMessageTypes.SidecarUnavailable); return; }
                var responseJson = await client.SearchSimilarDocsAsync(documentText, limit, excludePath, _formHostCts.Token);
                // Upstream text that is not a JSON object throws here and is reported through the
                // catch with the exception message.
                var parsed = JObject.Parse(responseJson);
                var payload = new JObject { ["status"] = ProtoAgentStatus.Ok, ["results"] = parsed["results"], ["embeddingMode"] = parsed["embeddingMode"] };
                var envelope = new JObject { ["type"] = IpcMessageTypes.SimilarResult, ["messageId"] = messageId, ["payload"] = payload };
                SendMessage(envelope.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "SEARCH_SIMILAR_DOCS: failed");
                SendErrorResponse(IpcMessageTypes.SimilarResult, messageId, ex.Message);
            }
        }

        /// <summary>
        /// Builds the envelope with the raw upstream text first, then parses both and replaces raw
        /// with the upstream hits and embeddingMode, so the page never receives the raw string.
        /// </summary>
        private void SendRaSearchResponse(int messageId, string upstreamJson)
        {
            var outer = JsonConvert.SerializeObject(new
            {
                type = IpcMessageTypes.SearchResult,
                messageId,
                payload = new { status = ProtoAgentStatus.Ok, raw = upstreamJson }
            }, CamelCasePropertyNamesIgnoreNullSerializationSettings);
            try
            {
                // If the upstream body is not a JSON object the parse throws, and the page gets
                // BadUpstreamResponse instead of a partial result.
                var envelope = JObject.Parse(outer);
                var upstream = JObject.Parse(upstreamJson);
                envelope["payload"]!["hits"] = upstream["hits"];
                envelope["payload"]!["embeddingMode"] = upstream["embeddingMode"];
                ((JObject)envelope["payload"]!).Remove("raw");
                SendMessage(envelope.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "RUN_SEARCH: failed to parse upstream payload");
                SendSearchErrorResponse(messageId, IpcMessageTypes.BadUpstreamResponse);
            }
        }

        /// <summary>
        /// Error counterpart of SendRaSearchResponse, using the same SearchResult type so the page
        /// can pair it by messageId.
        /// </summary>
        private void SendSearchErrorResponse(int messageId, string message)
        {
            var outer = JsonConvert.SerializeObject(new
            {
                type = IpcMessageTypes.SearchResult,
                messageId,
                payload = new { status = ProtoAgentStatus.Error, message }
            }, CamelCasePropertyNamesIgnoreNullSerializationSettings);
            SendMessage(outer);
        }

        /// <summary>
        /// The client is created once with a 30-second timeout; baseAddress is applied only on that
        /// first call, so later calls reuse the first endpoint even if a different one is passed.
        /// </summary>
        private HttpClient GetOrCreateSidecarHttpClient(Uri baseAddress)
        {
            lock (_httpClientSyncRoot)
            {
                if (_sidecarHttpClient == null)
                {
                    _sidecarHttpClient = new HttpClient { BaseAddress = baseAddress, Timeout = TimeSpan.FromSeconds(30) };
                }
                return _sidecarHttpClient;
            }
        }

        /// <summary>
        /// Returns null only when the server has no endpoint. A new client is built per request
        /// with a fresh nonce fetched under a 10-second limit, but all of them share one
        /// HttpClient; nonce failures propagate to the calling handler.
        /// </summary>
        private async Task<SimilaritySearchClient?> CreateSimilaritySearchClientAsync()
        {
            var baseAddress = _elsaServerService.Endpoint;
            if (baseAddress == null) return null;
            var nonce = await _elsaServerService.GetDocSimilarityNonceAsync(TimeSpan.FromSeconds(10), _formHostCts.Token);
            // PersistTokens is handed to the client as the callback for saving refreshed tokens.
            return new SimilaritySearchClient(GetOrCreateSidecarHttpClient(baseAddress), nonce, PersistTokens);
        }

        /// <summary>
        /// Writes tokens returned by the search client into the same token storage that
        /// GetSidecarUpstreamCredentials and the Box handlers read from.
        /// </summary>
        private void PersistTokens(string accessToken, string? newRefreshToken, DateTimeOffset? expiresInAbsolute)
        {
            Logger?.LogInformation("InitStore: wiping old token store and persisting refreshed agent tokens");
            _boxTokenStorage.SaveTokens(accessToken, newRefreshToken, expiresInAbsolute);
        }

        /// <summary>
        /// Lazily creates the single Box HTTP service under its lock, so concurrent handlers
        /// receive the same instance.
        /// </summary>
        private BoxIntegrationHttpService GetBoxIntegrationHttpService()
        {
            lock (_boxHttpServiceSyncRoot)
            {
                return _boxIntegrationHttpService ??= new BoxIntegrationHttpService(
                    _elsaServerService, _boxTokenStorage, _boxCredentialsStorage);
            }
        }

        /// <summary>
        /// Unparseable requests are dropped without a reply. The fetched configuration is answered
        /// as CONFIG_SAVED, the same reply type SAVE_CONFIG uses.
        /// </summary>
        private async Task OnGetConfig(string jsonString)
        {
            IdEnvelope? p;
            try { p = JsonConvert.DeserializeObject<IdEnvelope>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = p?.Payload?.MessageId ?? 0;

            try
            {
                var client = await CreateSimilaritySearchClientAsync();
                if (client == null) { SendConfigErrorResponse(messageId, IpcMessageTypes.SidecarUnavailable); return; }
                var json = await client.GetConfigAsync(_formHostCts.Token);
                SendConfigSavedResponse(messageId, json);
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "GET_CONFIG failed");
                SendConfigErrorResponse(messageId, ex.Message);
            }
        }

        /// <summary>
        /// The config value is re-serialized compactly before being sent upstream; a request
        /// without a config gets ConfigMissing.
        /// </summary>
        private async Task OnSaveConfig(string jsonString)
        {
            SaveConfigRequest? p;
            try { p = JsonConvert.DeserializeObject<SaveConfigRequest>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = p?.Payload?.MessageId ?? 0;
            var configJson = p?.Payload?.Config;
            if (configJson == null)
            {
                SendConfigErrorResponse(messageId, IpcMessageTypes.ConfigMissing);
                return;
            }

            try
            {
                var client = await CreateSimilaritySearchClientAsync();
                if (client == null) { SendConfigErrorResponse(messageId, IpcMessageTypes.SidecarUnavailable); return; }
                var json = await client.SetConfigAsync(configJson.ToString(Formatting.None), _formHostCts.Token);
                SendConfigSavedResponse(messageId, json);
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "SAVE_CONFIG failed");
                SendConfigErrorResponse(messageId, ex.Message);
            }
        }

        /// <summary>
        /// Starts indexing upstream, passing the current Box credentials, which may be null when no
        /// access token is stored.
        /// </summary>
        private async Task OnRunIndexNow(string jsonString)
        {
            IdEnvelope? p;
            try { p = JsonConvert.DeserializeObject<IdEnvelope>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = p?.Payload?.MessageId ?? 0;

            try
            {
                var client = await CreateSimilaritySearchClientAsync();
                if (client == null) { SendIndexErrorResponse(messageId, IpcMessageTypes.SidecarUnavailable); return; }
                var json = await client.RunIndexNowAsync(GetSidecarUpstreamCredentials(), _formHostCts.Token);
                SendIndexStartedResponse(messageId, json);
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "RUN_INDEX_NOW failed");
                SendIndexErrorResponse(messageId, ex.Message);
            }
        }

        /// <summary>
        /// A null or empty job id is answered with an error at once, without contacting upstream.
        /// </summary>
        private async Task OnPollJob(string jsonString)
        {
            PollJobRequest? p;
            try { p = JsonConvert.DeserializeObject<PollJobRequest>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = p?.Payload?.MessageId ?? 0;
            var jobId = p?.Payload?.JobId;
            if (string.IsNullOrEmpty(jobId))
            {
                SendJobErrorResponse(messageId, "Job id missing");
                return;
            }

            try
            {
                var client = await CreateSimilaritySearchClientAsync();
                if (client == null) { SendJobErrorResponse(messageId, IpcMessageTypes.SidecarUnavailable); return; }
                var json = await client.GetJobAsync(jobId!, _formHostCts.Token);
                SendJobStatusResponse(messageId, json);
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "POLL_JOB failed");
                SendJobErrorResponse(messageId, ex.Message);
            }
        }

        /// <summary>
        /// Places the whole upstream object under payload.config; a body that is not a JSON object
        /// is replaced by BadUpstreamResponse.
        /// </summary>
        private void SendConfigSavedResponse(int messageId, string upstreamJson)
        {
            try
            {
                var parsed = JObject.Parse(upstreamJson);
                var obj = new JObject
                {
                    ["type"] = "CONFIG_SAVED",
                    ["messageId"] = messageId,
                    ["payload"] = new JObject { ["status"] = ProtoAgentStatus.Ok, ["config"] = parsed }
                };
                SendMessage(obj.ToString(Formatting.None));
            }
            catch (Exception ex) { Logger?.LogWarning(ex, "SAVE_CONFIG: parse failed"); SendConfigErrorResponse(messageId, IpcMessageTypes.BadUpstreamResponse); }
        }

        /// <summary>
        /// Errors share the CONFIG_SAVED type so the page can match them to its request by type and
        /// messageId.
        /// </summary>
        private void SendConfigErrorResponse(int messageId, string message)
        {
            SendErrorResponse("CONFIG_SAVED", messageId, message);
        }

        /// <summary>
        /// Only jobId and state are copied from the upstream object; its other fields are dropped.
        /// </summary>
        private void SendIndexStartedResponse(int messageId, string upstreamJson)
        {
            try
            {
                var parsed = JObject.Parse(upstreamJson);
                var obj = new JObject
                {
                    ["type"] = "INDEX_STARTED",
                    ["messageId"] = messageId,
                    ["payload"] = new JObject { ["status"] = ProtoAgentStatus.Ok, ["jobId"] = parsed["jobId"], ["state"] = parsed["state"] }
                };
                SendMessage(obj.ToString(Formatting.None));
            }
            catch (Exception ex) { Logger?.LogWarning(ex, "RUN_INDEX_NOW: parse failed"); SendIndexErrorResponse(messageId, IpcMessageTypes.BadUpstreamResponse); }
        }

        /// <summary>
        /// Error replies for indexing reuse the INDEX_STARTED type.
        /// </summary>
        private void SendIndexErrorResponse(int messageId, string message)
        {
            SendErrorResponse("INDEX_STARTED", messageId, message);
        }

        /// <summary>
        /// Forwards the whole upstream job object under payload.job.
        /// </summary>
        private void SendJobStatusResponse(int messageId, string upstreamJson)
        {
            try
            {
                var parsed = JObject.Parse(upstreamJson);
                var obj = new JObject
                {
                    ["type"] = "JOB_STATUS",
                    ["messageId"] = messageId,
                    ["payload"] = new JObject { ["status"] = ProtoAgentStatus.Ok, ["job"] = parsed }
                };
                SendMessage(obj.ToString(Formatting.None));
            }
            catch (Exception ex) { Logger?.LogWarning(ex, "POLL_JOB: parse failed"); SendJobErrorResponse(messageId, IpcMessageTypes.BadUpstreamResponse); }
        }

        /// <summary>
        /// Error replies for polling reuse the JOB_STATUS type, including the missing-job-id case.
        /// </summary>
        private void SendJobErrorResponse(int messageId, string message)
        {
            SendErrorResponse("JOB_STATUS", messageId, message);
        }

        /// <summary>
        /// Unparseable requests are dropped silently; every other outcome sends a WipeIndexResult
        /// reply.
        /// </summary>
        private async Task OnWipeIndex(string jsonString)
        {
            WipeIndexRequest? req;
            try { req = JsonConvert.DeserializeObject<WipeIndexRequest>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = req?.Payload?.MessageId ?? 0;
            // Only an exact ScopeAll value keeps the full scope; null or any other value narrows
            // the wipe to ScopeDocuments.
            var scopeValue = req?.Payload?.Scope == IpcMessageTypes.ScopeAll ? IpcMessageTypes.ScopeAll : IpcMessageTypes.ScopeDocuments;

            try
            {
                var client = await CreateSimilaritySearchClientAsync();
                if (client == null) { SendErrorResponse(IpcMessageTypes.WipeIndexResult, messageId, IpcMessageTypes.SidecarUnavailable); return; }
                var wipeJson = await client.WipeIndexAsync(scopeValue, _formHostCts.Token);
                // The inner try separates a body that cannot be parsed, answered with
                // BadUpstreamResponse, from a transport failure, answered with the exception
                // message.
                try
                {
                    var parsed = JObject.Parse(wipeJson);
                    var payload = new JObject { ["status"] = ProtoAgentStatus.Ok, ["deleted"] = parsed["deleted"] };
                    var envelope = new JObject { ["type"] = IpcMessageTypes.WipeIndexResult, ["messageId"] = messageId, ["payload"] = payload };
                    SendMessage(envelope.ToString(Formatting.None));
                }
                catch { SendErrorResponse(IpcMessageTypes.WipeIndexResult, messageId, IpcMessageTypes.BadUpstreamResponse); }
            }
            catch (Exception ex) { if (IsCancellation(ex)) return; Logger?.LogWarning(ex, "WIPE_INDEX: failed"); SendErrorResponse(IpcMessageTypes.WipeIndexResult, messageId, ex.Message); }
        }

        /// <summary>
        /// Shows a folder dialog owned by this form and returns the chosen path; the dialog must
        /// run on the UI thread.
        /// </summary>
        private void OnPickFolder(string jsonString)
        {
            IdEnvelope? p;
            try { p = JsonConvert.DeserializeObject<IdEnvelope>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = p?.Payload?.MessageId ?? 0;

            void MarshalResultToUi()
            {
                try
                {
                    // The form may close between BeginInvoke posting this work and its running, so
                    // a disposed form shows no dialog and sends no reply.
                    if (IsDisposed) return;
                    using (var dialog = new FolderBrowserDialog())
                    {
                        dialog.Description = "Select a folder";
                        dialog.ShowNewFolderButton = false;
                        DialogResult result;
                        try
                        {
                            result = dialog.ShowDialog(this);
                        }
                        catch (Exception ex)
                        {
                            Logger?.LogWarning(ex, "PICK_FOLDER: folder dialog failed");
                            SendErrorResponse("PICK_FOLDER_RESULT", messageId, ex.Message);
                            return;
                        }
                        // Cancelling the dialog still counts as success with a null path; the
                        // ignore-null serializer then leaves path out of the payload.
                        if (result != DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath))
                        {
                            SendPickFolderResponse(messageId, null);
                            return;
                        }
                        SendPickFolderResponse(messageId, dialog.SelectedPath);
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogWarning(ex, "PICK_FOLDER: failed to open folder picker");
                    SendErrorResponse("PICK_FOLDER_RESULT", messageId, ex.Message);
                }
            }

            // BeginInvoke queues the dialog on the UI thread and returns at once, so the message
            // handler does not wait for the user.
            if (InvokeRequired) { BeginInvoke(new Action(MarshalResultToUi)); return; }
            MarshalResultToUi();
        }

        private void SendPickFolderResponse(int messageId, string? path)
        {
            var outer = JsonConvert.SerializeObject(new
            {
                type = "PICK_FOLDER_RESULT",
                messageId,
                payload = new { status = ProtoAgentStatus.Ok, path }
            }, CamelCasePropertyNamesIgnoreNullSerializationSettings);
            SendMessage(outer);
        }

        /// <summary>
        /// Replies to the page's INIT message by passing the initial query; there is no messageId
        /// because this answers no numbered request.
        /// </summary>
        private void OnInit()
        {
            if (string.IsNullOrEmpty(_initialQuery)) return;
            var jsonString = JsonConvert.SerializeObject(new
            {
                type = IpcMessageTypes.UiParameters,
                payload = new { initialQuery = _initialQuery }
            }, CamelCasePropertyNamesIgnoreNullSerializationSettings);

            SendMessage(jsonString);
        }

        /// <summary>
        /// Shared error shape for every reply type: type, messageId and a payload with error status
        /// and message; a null message is left out by the serializer.
        /// </summary>
        private void SendErrorResponse(string type, int messageId, string message)
        {
            var outer = JsonConvert.SerializeObject(new
            {
                type,
                messageId,
                payload = new { status = ProtoAgentStatus.Error, message }
            }, CamelCasePropertyNamesIgnoreNullSerializationSettings);
            SendMessage(outer);
        }

        /// <summary>
        /// Uses the upstream status object itself as the payload and overwrites its status key with
        /// ok, so an upstream field called status is replaced.
        /// </summary>
        private async Task OnGetStatus(string jsonString)
        {
            IdEnvelope? p;
            try { p = JsonConvert.DeserializeObject<IdEnvelope>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = p?.Payload?.MessageId ?? 0;

            try
            {
                var client = await CreateSimilaritySearchClientAsync();
                if (client == null) { SendErrorResponse(IpcMessageTypes.Status, messageId, IpcMessageTypes.SidecarUnavailable); return; }
                var statusJson = await client.GetStatusAsync(_formHostCts.Token);
                var obj = JObject.Parse(statusJson);
                obj["status"] = ProtoAgentStatus.Ok;
                var envelope = new JObject { ["type"] = IpcMessageTypes.Status, ["messageId"] = messageId, ["payload"] = obj };
                SendMessage(envelope.ToString(Formatting.None));
            }
            catch (Exception ex) { if (IsCancellation(ex)) return; Logger?.LogWarning(ex, "GET_STATUS: failed"); SendErrorResponse(IpcMessageTypes.Status, messageId, ex.Message); }
        }

        /// <summary>
        /// Returns null when no access token is stored, so indexing receives no credentials at all.
        /// Refresh token and expiry are added only when present, and client id and secret only as a
        /// pair.
        /// </summary>
        private List<(string, string)>? GetSidecarUpstreamCredentials()
        {
            var accessToken = _boxTokenStorage.GetAccessToken();
            if (string.IsNullOrEmpty(accessToken)) return null;

            var credentials = new List<(string, string)> { ("box_access_token", accessToken!) };
            var refreshToken = _boxTokenStorage.GetRefreshToken();
            if (!string.IsNullOrEmpty(refreshToken))
            {
                credentials.Add(("box_refresh_token", refreshToken!));
            }
            var expiresAt = _boxTokenStorage.GetExpiresAt();
            if (expiresAt.HasValue)
            {
                // The expiry is sent as whole Unix seconds formatted with the invariant culture,
                // so the digits do not depend on the user's locale.
                credentials.Add(("box_expires_at", expiresAt.Value.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)));
            }
            var clientId = _boxCredentialsStorage.GetClientId();
            var clientSecret = _boxCredentialsStorage.GetClientSecret();
            if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(clientSecret))
            {
                credentials.Add(("box_client_id", clientId!));
                credentials.Add(("box_client_secret", clientSecret!));
            }
            return credentials;
        }

        /// <summary>
        /// Reports whether credentials are configured and whether an access token is stored;
        /// connected reflects only that a token exists, not that it still works.
        /// </summary>
        private async Task OnBoxGetAuthStatus(string jsonString)
        {
            IdEnvelope? req;
            try { req = JsonConvert.DeserializeObject<IdEnvelope>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = req?.Payload?.MessageId ?? 0;

            try
            {
                var boxCredentialsConfigured = _boxCredentialsStorage.HasCredentials();
                var accessToken = _boxTokenStorage.GetAccessToken();
                var hasToken = !string.IsNullOrEmpty(accessToken);
                string? serverName = null;

                if (hasToken)
                {
                    // When a token exists, the current user's name is fetched with it; if that
                    // call throws, the page gets an error reply rather than a partial status.
                    var user = await GetBoxIntegrationHttpService().GetCurrentUserAsync(accessToken!, _formHostCts.Token);
                    serverName = user?.Name;
                }

                var resultJson = new JObject
                {
                    ["status"] = ProtoAgentStatus.Ok,
                    ["connected"] = hasToken,
                    ["boxCredentialsConfigured"] = boxCredentialsConfigured
                };
                // serverName is added only when a user name was returned, so the page must
                // tolerate its absence.
                if (serverName != null)
                    resultJson["serverName"] = serverName;

                var envelope = new JObject
                {
                    ["type"] = IpcMessageTypes.BoxAuthStatusResult,
                    ["messageId"] = messageId,
                    ["payload"] = resultJson
                };
                SendMessage(envelope.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "BOX_GET_AUTH_STATUS failed");
                SendErrorResponse(IpcMessageTypes.BoxAuthStatusResult, messageId, ex.Message);
            }
        }

        /// <summary>
        /// Obtains a Box access token through the integration service and stores it; the page only
        /// learns success or failure, never the token itself.
        /// </summary>
        private async Task OnBoxGetAccessToken(string jsonString)
        {
            IdEnvelope? req;
            try { req = JsonConvert.DeserializeObject<IdEnvelope>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch { return; }
            var messageId = req?.Payload?.MessageId ?? 0;

            try
            {
                // Without stored client credentials no request is made and the page gets
                // NoCredentials.
                if (!_boxCredentialsStorage.HasCredentials())
                {
                    SendBoxTokenResponse(messageId, false, IpcMessageTypes.NoCredentials);
                    return;
                }

                var resp = await GetBoxIntegrationHttpService()
                    .GetAccessTokenAsync(_formHostCts.Token);
                if (resp == null || resp.Status != ProtoAgentStatus.Ok)
                {
                    // A null response or a non-ok status is reported with the service's message
                    // when it has one, otherwise BoxAuthError.
                    SendBoxTokenResponse(messageId, false, resp?.Message ?? IpcMessageTypes.BoxAuthError);
                    return;
                }

                // Converts relative lifetime to an absolute time from now: ExpiresInSeconds of
                // 3600 becomes the current UTC time plus one hour, and a missing value stores no
                // expiry.
                DateTimeOffset? absoluteExpiresAt = resp.ExpiresInSeconds is { } e
                    ? DateTimeOffset.UtcNow.AddSeconds(e)
                    : null;
                // Tokens are saved before the success reply so later requests that read the
                // storage already see them.
                _boxTokenStorage.SaveTokens(resp.AccessToken, resp.RefreshToken, absoluteExpiresAt);

                SendBoxTokenResponse(messageId, true, null);
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "BOX_GET_ACCESS_TOKEN failed");
                SendBoxTokenResponse(messageId, false, ex.Message);
            }
        }

        /// <summary>
        /// connected mirrors ok; message is added only when an error string is supplied.
        /// </summary>
        private void SendBoxTokenResponse(int messageId, bool ok, string? error)
        {
            var envelope = new JObject
            {
                ["type"] = IpcMessageTypes.BoxAccessTokenResult,
                ["messageId"] = messageId,
                ["payload"] = new JObject
                {
                    ["status"] = ok ? ProtoAgentStatus.Ok : ProtoAgentStatus.Error,
                    ["connected"] = ok
                }
            };
            if (error != null)
            {
                ((JObject)envelope["payload"]!)["message"] = error;
            }
            SendMessage(envelope.ToString(Formatting.None));
        }

        /// <summary>
        /// Lists the items of the requested Box folder (or the Box root when no folder id
        /// is supplied), keeping only folder-type entries.
        /// </summary>
        private async Task OnBoxListFolder(string jsonString)
        {
            // A deserialize failure is logged and unanswered; a missing payload lists the root
            // under messageId 0.
            BoxListFolderRequest? req;
            try { req = JsonConvert.DeserializeObject<BoxListFolderRequest>(jsonString, CamelCasePropertyNamesSerializationSettings); }
            catch (Exception ex) { Logger?.LogWarning(ex, "BOX_LIST_FOLDER deserialize threw"); return; }
            var messageId = req?.Payload?.MessageId ?? 0;
            var folderId = req?.Payload?.FolderId;

            try
            {
                // Listing needs a stored access token; without one the page is told it is not
                // signed in.
                var accessToken = _boxTokenStorage.GetAccessToken();
                if (string.IsNullOrEmpty(accessToken))
                {
                    SendErrorResponse(IpcMessageTypes.BoxListFolderResult, messageId, IpcMessageTypes.BoxNotSignedIn);
                    return;
                }

                var http = GetBoxIntegrationHttpService();
                // An empty folder id or the root folder constant lists the root; any other id
                // lists that folder.
                var items = (string.IsNullOrEmpty(folderId) || folderId == Constants.BoxRootFolderId)
                    ? await http.GetRootItemsAsync(accessToken, _formHostCts.Token)
                    : await http.GetFolderItemsAsync(accessToken, folderId, _formHostCts.Token);
                // A null item list from the service is reported as BoxApiError, distinct from an
                // empty list, which replies with no entries.
                if (items == null)
                {
                    SendErrorResponse(IpcMessageTypes.BoxListFolderResult, messageId, IpcMessageTypes.BoxApiError);
                    return;
                }

                var filtered = new JArray();
                foreach (var item in items)
                {
                    // Keeps entries whose type is folder or trash and skips all others, such as
                    // files; only id, name and type are sent.
                    if (item.Type != "folder" && item.Type != "trash") continue;
                    filtered.Add(new JObject
                    {
                        ["id"] = item.Id,
                        ["name"] = item.Name,
                        ["type"] = item.Type
                    });
                }
                var response = new JObject
                {
                    ["type"] = IpcMessageTypes.BoxListFolderResult,
                    ["messageId"] = messageId,
                    ["payload"] = new JObject
                    {
                        ["status"] = ProtoAgentStatus.Ok,
                        ["entries"] = filtered
                    }
                };
                SendMessage(response.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                if (IsCancellation(ex)) return;
                Logger?.LogWarning(ex, "BOX_LIST_FOLDER failed");
                SendErrorResponse(IpcMessageTypes.BoxListFolderResult, messageId, ex.Message);
            }
        }

        /// <summary>
        /// Opens a Box file in the user's default web browser after validating the link.
        /// </summary>
        private void OnOpenInBox(string jsonString)
        {
            // Unparseable requests and rejected ids are only logged; this handler never sends a
            // reply to the page.
            OpenInBoxRequest? p;
            try
            {
                p = JsonConvert.DeserializeObject<OpenInBoxRequest>(jsonString, CamelCasePropertyNamesSerializationSettings);
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "OPEN_IN_BOX: payload deserialization failed");
                return;
            }

            var boxFileId = p?.Payload?.BoxFileId;
            // TryValidate turns the file id into a URL and fails for ids it rejects, giving a
            // reason for the log.
            if (!BoxWebUrlResolution.TryValidate(boxFileId, out var url, out var error))
            {
                Logger?.LogWarning("OPEN_IN_BOX: rejected ({Reason}) raw={Id}", error, boxFileId ?? "(empty)");
                return;
            }

            // Only the validated URL's absolute form is handed to the shell, on a thread-pool
            // thread so the handler does not block while the browser starts.
            var urlLocal = url!.AbsoluteUri;
            Task.Run(() =>
            {
                try
                {
                    Process.Start(new ProcessStartInfo(urlLocal) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Logger?.LogWarning(ex, "OPEN_IN_BOX: shell open failed");
                }
            });
        }
    }
}
