/*
 * Hosts a WebView2 settings page inside a WinForms form and answers messages the page sends back.
 * EnsureWebViewInitialized starts setup once: it registers a start-up script built from the user
 * id and form settings, then navigates to the settings entry page. Each incoming JSON message goes
 * to the shared message dispatcher first. Only messages it does not handle are matched here: a
 * diff request replies with the stored swap-left-right preference, and a swap-left-right update
 * stores the new preference and asks the add-in to broadcast the viewer settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.DocumentOperationService;
using Elsa.Settings.Interfaces;
using Elsa.UserId;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using static asu.I;

namespace Elsa.Forms.SettingForm
{
    public class SettingForm : BaseWebViewForm.BaseWebViewForm
    {
        private readonly UserId.UserId _userId;
        // services / dependencies
        private readonly IDocumentOperationService _documentOperationService;
        private readonly IMessageDispatcher _messageDispatcher;

        private readonly FormSettings _settings;
        private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(a("312a16364214432e5e28163a571f2e384d1a214726701034741303361544"));
        /// <summary>
        /// Completed the first time the page requests diff data; TrySetResult makes later requests
        /// a no-op instead of throwing.
        /// </summary>
        private readonly TaskCompletionSource<bool> _webViewInitialized = new TaskCompletionSource<bool>();

        private readonly IContainer _components;

        private readonly ISettings _userSettings;
        /// <summary>
        /// Guards EnsureWebViewInitialized so setup is scheduled at most once per form.
        /// </summary>
        private bool _isWebViewInitialized;

        public SettingForm(
            UserId.UserId userId,
            IDocumentOperationService documentOperationService,
            FormSettings settings,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            ISettings userSettings) : base(exceptionCatcher)
        {
            _userId = userId;
            _documentOperationService = documentOperationService;
            _settings = settings;
            _messageDispatcher = messageDispatcher;
            _userSettings = userSettings;
        }

        /// <summary>
        /// Ensures WebView is initialized (can be called before form is shown)
        /// </summary>
        public void EnsureWebViewInitialized()
        {
            if (_isWebViewInitialized)
                return;

            // Set before the work is scheduled, so a second call returns at once even while the
            // first initialization is still pending.
            _isWebViewInitialized = true;

            // BaseWebViewForm defines RunOnWinFormsSc(Action)
            this.RunOnWinFormsSc(InitializeWebViewAsync);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components is not null) _components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Overrides BaseWebViewForm's abstract InitializeThis method.
        /// This is called from the InitializeComponent method to initialize the form components.
        /// Called from the base class in InitializeComponent during Initialize.
        /// </summary>
        protected override void InitializeThis()
        {
            // Declares 96 DPI dimensions but turns automatic scaling off, so WinForms does not
            // rescale the hosted controls on high-DPI displays.
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.None;

            Name = BaseWebViewFormResources.DiffFormName;
            Text = BaseWebViewFormResources.DiffFormName;
        }

        /// <summary>
        /// Overrides BaseWebViewForm's abstract InitializeWebView method.
        /// Sets up WebView2-specific properties after BaseWebView is created.
        /// </summary>
        protected override void InitializeWebView()
        {
            // Files dropped onto the view are not opened by WebView2.
            baseWebView.AllowExternalDrop = false;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = nameof(baseWebView);
            baseWebView.TabIndex = 0;
            // Docking to fill overrides the -1,-1 location and stretches the view over the whole
            // form.
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1;
        }

        /// <summary>
        /// Being async void, any exception that escaped would go to the synchronization context, so
        /// the whole body is wrapped in a catch that logs instead.
        /// </summary>
        private async void InitializeWebViewAsync()
        {
            _logger.LogInformation(
                "[InitializeWebViewAsync] InvokeRequired: {InvokeRequired}, ThreadId: {ThreadId}, SyncContext: {SyncContext}, DebuggerAttached: {DebuggerAttached}",
                InvokeRequired,
                Environment.CurrentManagedThreadId,
                SynchronizationContext.Current?.GetType().FullName ?? BaseWebViewFormResources.NA,
                Debugger.IsAttached);

            try
            {
                if (InvokeRequired)
                {
                    // Called from another thread, the method runs itself again on the UI thread
                    // and returns; Invoke blocks until that call reaches its first await.
                    Invoke(new Action(InitializeWebViewAsync));
                    return;
                }

                // Compute entry HTML path
                var entryPath = BaseWebViewFormResources.SettingFormEntryPath;

                if (Debugger.IsAttached)
                {
                    // With a debugger attached, the bare entry path gets the protocol and web
                    // directory prefixes; otherwise the path is used as it is.
                    entryPath = Path.Combine(BaseWebViewFormResources.WebView2UrlProtocol, BaseWebViewFormResources.WebViewDirectory, BaseWebViewFormResources.SettingFormEntryPath);
                }

                // Registered before navigation so the script runs at the start of the page that
                // NavigateTo loads next.
                RegisterDocumentStartScript(BuildInitScript(_userId, _settings));

                _logger.LogInformation("[InitializeWebViewAsync] Calling NavigateTo with path: {Path}", entryPath);

                // Use the base class NavigateTo which registers the path and navigates
                await NavigateTo(NavigationType.Path, entryPath).ConfigureAwait(true);

                // ConfigureAwait(true) on the await means this line runs back on the UI thread.
                _logger.LogInformation("[InitializeWebViewAsync] NavigateTo completed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "InitializeWebViewAsync failed.");
            }
        }

        /// <summary>
        /// Messages that fail to deserialize to null are dropped, and types neither the dispatcher
        /// nor the two checks below recognise are ignored without a reply.
        /// </summary>
        public override void MessageReceived(string jsonString)
        {
            var options = SharedJsonSerializerSettings.UpperCaseIndented;

            var message = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, options);
            if (message is null) return;

            // Use the new message dispatcher for handling messages
            if (_messageDispatcher.Dispatch(message, jsonString, SendMessage, _documentOperationService)) return;

            
            // Only reached when the dispatcher returns false for this message.
            if (message.Type == BaseWebViewFormResources.WebViewMessageType_RequestDiff)
            {
                // WebView ready signal
                _webViewInitialized.TrySetResult(true);
                // The diff request doubles as the page-ready signal, so the reply is sent only
                // once the page can run scripts.
                ReplyDiffData();
                return;
            }

            if (message.Type == BaseWebViewFormResources.WebViewMessageType_RequestSetDiffViewerSwapLeftRight)
            {
                // Runs synchronously despite its name; the JSON is parsed a second time into the
                // specific message type.
                HandleSetDiffViewerSwapLeftRightAsync(jsonString);
                return;
            }

        }

        /// <summary>
        /// Builds a script by placing the converted swap-left-right setting between the start and
        /// end fragments and runs it in the page; failures are logged with the exception message
        /// only.
        /// </summary>
        private void ReplyDiffData()
        {
            try
            {
                // Add setting value
                var swapLeftRight = DiffForm.DiffViewerForm.GetSettingValue(_userSettings.DiffViewerSwapLeftRight);
                ExecuteScript(BaseWebViewFormResources.LoadDiffJsStart + swapLeftRight +
                              BaseWebViewFormResources.LoadDiffJsEnd);
            }
            catch (Exception ex)
            {
                _logger.LogError(BaseWebViewFormResources.ErrorLoadingDiffData,
                    ex.Message);
            }
        }

        private void HandleSetDiffViewerSwapLeftRightAsync(string message)
        {
            _logger.LogInformation(BaseWebViewFormResources.DebugHandlingDiffViewerMouseObtainFocus,
                Environment.CurrentManagedThreadId,
                SynchronizationContext.Current?.GetType().FullName ?? BaseWebViewFormResources.NA);

            try
            {
                // Uses the non-indented upper-case settings, unlike the first parse in
                // MessageReceived.
                var options = SharedJsonSerializerSettings.UpperCase;

                var setDiffViewerSwapLeftRightMessage =
                    JsonConvert.DeserializeObject<SetDiffViewerSwapLeftRightMessage>(message, options);

                // A null message or a missing payload leaves the setting unchanged and skips the
                // broadcast.
                if (setDiffViewerSwapLeftRightMessage?.Payload == null) return;

                var swapLeftRight = setDiffViewerSwapLeftRightMessage.Payload.SwapLeftRight;
                _logger.LogInformation(BaseWebViewFormResources.DebugSwapLeftRightValue, swapLeftRight);

                // The user setting is written before the broadcast, so other views that are
                // refreshed read the new value.
                _userSettings.DiffViewerSwapLeftRight = swapLeftRight;

                // If the add-in services or the web view manager are null, the setting is still
                // saved but no broadcast is sent.
                global::Elsa.ThisAddIn.Instance.GetAddinServices()?.WebViewManagerService
                    ?.BroadcastDiffViewerSettings();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, BaseWebViewFormResources.ErrorHandlingDiffViewerMouseObtainFocus);
            }
        }
    }
}
