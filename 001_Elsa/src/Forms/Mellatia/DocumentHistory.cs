/*
 * Keeps a WebView2 task pane page informed of the selected organization and of the current
 * document and project ids. Once base initialization finishes, the pane listens for messages from
 * the page. When the page posts the type returned by EasterEgg.ZopqmfYvqgbmOnBKxbro, it sends the
 * organization first and then the ids. The ids are sent again when the saved context is updated or
 * a file path request is handled, and callers can also push an explicit project and document pair.
 * Every send is skipped until _initializedWebView is set.
 */
using Elsa.Authentication.Cognito;
using Elsa.Commons;
using Elsa.Forms.Messages;
using Elsa.Mellatia;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.MellatiaSavedContextService;
using Elsa.UserId;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Elsa.Forms.Mellatia
{
    public class DocumentHistory : MellatiaTaskPaneBase
    {
        /// <summary>
        /// Invoked on every send, so the page gets the context as it is at that moment rather than
        /// at construction. A null result sends both ids as null.
        /// </summary>
        private readonly Func<MellatiaSavedContext> getMellatiaSavedContext;

        public DocumentHistory(
            UserId.UserId userId,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            ITokenProvider tokenProvider,
            IDocumentOperationService documentOperationService,
            IMellatiaUserInfoService mellatiaUserInfoService,
            Func<MellatiaSavedContext> getMellatiaSavedContext,
            int hostWindowHwnd)
            : base(userId, exceptionCatcher, messageDispatcher, tokenProvider, documentOperationService,
                  mellatiaUserInfoService, hostWindowHwnd)
        {
            this.getMellatiaSavedContext = getMellatiaSavedContext;
        }

        protected override string FormName => EasterEgg.NBYkvNFthVOpctIsShf();
        protected override string RouteParameter => EasterEgg.URFjpkcjeRPGGXfDfFt();

        /// <summary>
        /// Callers cannot await this async void method; failures surface through
        /// ExceptionCatcher.RunAsync instead. The base call is not awaited, so the loop polls every
        /// millisecond until the base has set _initializedWebView and baseWebView. Only then is
        /// CoreWebView2 available for subscribing.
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
        /// The handler is detached first, so the WebView2 keeps no reference to this pane. Any
        /// exception from a view that is already gone is swallowed so the base cleanup still runs.
        /// </summary>
        protected override void DisposeTaskPaneResources()
        {
            try
            {
                if (baseWebView?.CoreWebView2 != null)
                {
                    baseWebView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
                }
            }
            catch (Exception ex)
            {
                // WebView2 already disposed - safe to ignore
            }

            base.DisposeTaskPaneResources();
        }

        /// <summary>
        /// Every message is parsed into BaseMessageType, and only its Type is inspected. Parse
        /// errors and exceptions from the sends are swallowed, so a malformed message from the page
        /// is simply ignored.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                var json = e.WebMessageAsJson;

                // Use shared serializer settings (reduces allocation pressure)
                var settings = SharedJsonSerializerSettings.UpperCaseIndented;
                var baseMessage = JsonConvert.DeserializeObject<BaseMessageType>(json, settings);

                if (baseMessage?.Type == EasterEgg.ZopqmfYvqgbmOnBKxbro())
                {
                    // send organization update
                    var currentClientOrgId = _mellatiaUserInfoService.CurrentSelectedOrganization?.Id;
                    // With no organization selected, nothing is sent, not even the document and
                    // project ids.
                    if (currentClientOrgId != null)
                    {
                        SendOrganizationUpdate(currentClientOrgId);

                        // The ids follow the organization update, so the page receives them after
                        // the organization.
                        SendCurrentDocumentIdAndProjectId();
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The metadata argument is not read; the context comes from getMellatiaSavedContext
        /// instead.
        /// </summary>
        public void UpdateMellatiaSavedContext(MellatiaSavedContext metadata)
        {
            SendCurrentDocumentIdAndProjectId();
        }

        /// <summary>
        /// The base handles the request first; the ids are then resent so the page has them
        /// alongside the file path.
        /// </summary>
        protected override void HandleRequestFilePath(string jsonString, JsonSerializerSettings option)
        {
            base.HandleRequestFilePath(jsonString, option);
            SendCurrentDocumentIdAndProjectId();
            return;
        }

        /// <summary>
        /// The payload is an object with Type and Data. Its JSON is placed between the two
        /// EasterEgg strings and run in the page through ExecuteScript. A null context still sends
        /// a message, with null ids.
        /// </summary>
        private void SendCurrentDocumentIdAndProjectId()
        {
            if (!_initializedWebView)
            {
                return;
            }
            var mellatiaSavedContext = getMellatiaSavedContext.Invoke();
            var responseData = new { DocumentId = mellatiaSavedContext?.DocumentId, ProjectId = mellatiaSavedContext?.ProjectId };
            var message = JsonConvert.SerializeObject(
                new { Type = EasterEgg.VnVkmuUrxgepmSeSBie(), Data = responseData }, SharedJsonSerializerSettings.CamelCaseIndented);
            ExecuteScript(EasterEgg.BnpkhdImJleGVjdXRpbmdTY3JpcHQifQ() + message + EasterEgg.BNagxeNraXB0RXhlY3V0ZSJ9());
        }

        /// <summary>
        /// This uses the same envelope as SendCurrentDocumentIdAndProjectId but a different type,
        /// and the ids come from the caller, not from the saved context.
        /// </summary>
        public void SendUpdateDocumentHistoryInMellatia(string projectId, string documentId)
        {
            if (!_initializedWebView)
            {
                return;
            }
            var responseData = new { ProjectId = projectId, DocumentId = documentId };
            var message = JsonConvert.SerializeObject(
                new { Type = EasterEgg.VnVkmuUrxgepmSeSBSD(), Data = responseData }, SharedJsonSerializerSettings.CamelCaseIndented);
            ExecuteScript(EasterEgg.BnpkhdImJleGVjdXRpbmdTY3JpcHQifQ() + message + EasterEgg.BNagxeNraXB0RXhlY3V0ZSJ9());
        }
    }
}
