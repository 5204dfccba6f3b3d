/*
 * Forwards selected chunk text to a WebView2 task pane page and clears the host's highlights when
 * the pane is hidden or disposed. A TaskCompletionSource acts as a gate: it completes the first
 * time the page posts the type returned by EasterEgg.ZopqmfYvqgbmOnBKxbro. SendSelectedChunkText
 * awaits that gate, so text requested before the page is ready waits rather than being dropped.
 * Each send pushes the selected organization first, and nothing is sent when no organization is
 * selected. Highlights are cleared through the add-in services for this pane's host window.
 */
using Elsa;
using Elsa.Authentication.Cognito;
using Elsa.Commons;
using Elsa.Forms.Messages;
using Elsa.Mellatia;
using Elsa.Lib;
using Elsa.Services.AddinServices;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.MellatiaSavedContextService;
using Elsa.UserId;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Elsa.Forms.Mellatia
{
    public class SimilarArticle : MellatiaTaskPaneBase
    {
        /// <summary>
        /// Completed at most once, with TrySetResult, so repeated ready messages from the page do
        /// not throw.
        /// </summary>
        private readonly TaskCompletionSource<bool> _isHandleWebViewInitializedTaskCompletionSource = new TaskCompletionSource<bool>();

        public SimilarArticle(
            UserId.UserId userId,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            ITokenProvider tokenProvider,
            IDocumentOperationService documentOperationService,
            IMellatiaUserInfoService mellatiaUserInfoService,
            int hostWindowHwnd)
            : base(userId, exceptionCatcher, messageDispatcher, tokenProvider, documentOperationService,
                  mellatiaUserInfoService, hostWindowHwnd)
        {
            // Removed again in DisposeTaskPaneResources, so the handler lives exactly as long as
            // the pane.
            VisibleChanged += SimilarArticle_VisibleChanged;
        }

        protected override string FormName => EasterEgg.tMPUgLTZnVIMOsGEGB();
        protected override string RouteParameter => EasterEgg.ZuhotNQDzLWVSMHEQDE();

        /// <summary>
        /// Highlights are cleared before the event is detached and the base disposes, so they do
        /// not outlive the pane.
        /// </summary>
        protected override void DisposeTaskPaneResources()
        {
            ClearAllHighlights();
            VisibleChanged -= SimilarArticle_VisibleChanged;
            base.DisposeTaskPaneResources();
        }

        /// <summary>
        /// This follows the same pattern as the other panes: start base initialization, poll every
        /// millisecond until _initializedWebView and baseWebView are set, then subscribe.
        /// </summary>
        public override async void InitializeWebView2Async()
        {
            await ExceptionCatcher.RunAsync("InitializeWebView2Async", async () =>
            {
                base.InitializeWebView2Async();

                while (!_initializedWebView || baseWebView == null)
                {
                    await Task.Delay(1);
                }

                baseWebView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            });
        }

        /// <summary>
        /// Any message type other than the ready one returns early. Parse failures are swallowed,
        /// so only a well-formed ready message opens the gate.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var json = e.WebMessageAsJson;

                // Use shared serializer settings (reduces allocation pressure)
                var settings = SharedJsonSerializerSettings.UpperCaseIndented;
                var baseMessage = JsonConvert.DeserializeObject<BaseMessageType>(json, settings);

                if (baseMessage?.Type != EasterEgg.ZopqmfYvqgbmOnBKxbro())
                {
                    return;
                }
                _isHandleWebViewInitializedTaskCompletionSource.TrySetResult(true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A null argument returns immediately without waiting, while an empty string is still
        /// sent. If the page never posts the ready message, the await does not complete. Exceptions
        /// are swallowed.
        /// </summary>
        public async Task SendSelectedChunkText(string chunkText)
        {
            if (chunkText == null)
            {
                return;
            }

            try
            {
                await _isHandleWebViewInitializedTaskCompletionSource.Task;

                // send organization update
                var currentClientOrgId = _mellatiaUserInfoService.CurrentSelectedOrganization?.Id;
                if (currentClientOrgId != null)
                {
                    SendOrganizationUpdate(currentClientOrgId);
                    // This message uses lowercase property names and default serializer settings,
                    // unlike the Type and Data envelopes the other panes build with shared
                    // settings.
                    var message = JsonConvert.SerializeObject(
                        new { type = EasterEgg.IHlhKxYqDRdhPxYPURUBERQJARtdVw(), data = new { text = chunkText } });
                    SendMessage(message);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// The JSON is wrapped between the same two EasterEgg strings as the other panes' messages
        /// and executed as script. The argument is not validated here.
        /// </summary>
        public void SendMessage(string json)
        {
            ExecuteScript(
                    EasterEgg.BnpkhdImJleGVjdXRpbmdTY3JpcHQifQ() +
                    json +
                    EasterEgg.BNagxeNraXB0RXhlY3V0ZSJ9());
        }

        /// <summary>
        /// Only hiding clears highlights; showing the pane again does nothing here.
        /// </summary>
        private void SimilarArticle_VisibleChanged(object? sender, EventArgs e)
        {
            if (!Visible)
            {
                ClearAllHighlights();
            }
        }

        /// <summary>
        /// A zero HostWindowHandle means there is no window to target, so the call is skipped.
        /// Exceptions are swallowed so hiding or disposing is not interrupted.
        /// </summary>
        private void ClearAllHighlights()
        {
            try
            {
                var app = ThisAddIn.Instance?.GetAddinServices();
                if (app != null && HostWindowHandle != IntPtr.Zero)
                {
                    app.ClearSimilarArticleHighlightForWindow(HostWindowHandle.ToInt32());
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
