/*
 * Reports the selected organization and the current document and project ids to a WebView2 task
 * pane page. After base initialization, the page's ready message (the type from
 * EasterEgg.ZopqmfYvqgbmOnBKxbro) triggers only the organization update. The ids are sent
 * separately, when the saved context is updated or a file path request is handled. The context is
 * read through getMellatiaSavedContext at send time. Every send returns early until
 * _initializedWebView is set.
 */
using Elsa.Authentication.Cognito;
using Elsa.Commons;
using Elsa.Forms.Messages;
using Elsa.Mellatia;
using Elsa.Lib;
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
    public class SimilarDocument : MellatiaTaskPaneBase
    {
        /// <summary>
        /// Invoked on each send rather than cached, so the ids reflect the current context. A null
        /// result sends both ids as null.
        /// </summary>
        private readonly Func<MellatiaSavedContext> getMellatiaSavedContext;

        public SimilarDocument(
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

        protected override string FormName => EasterEgg.KsellYnnubS();
        protected override string RouteParameter => EasterEgg.XrjiosPqndoL();

        /// <summary>
        /// Waits for the base to finish initializing, polling every millisecond, before subscribing
        /// to CoreWebView2. Errors inside go through ExceptionCatcher.RunAsync because this method
        /// is async void.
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
        /// The handler is detached before the base cleanup. Exceptions from a torn-down view are
        /// swallowed so base.DisposeTaskPaneResources always runs.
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
            catch
            {
                // WebView2 already disposed - safe to ignore
            }

            base.DisposeTaskPaneResources();
        }

        /// <summary>
        /// Unlike the ready handling elsewhere, this sends only the organization, not the document
        /// and project ids. With no organization selected, it does nothing.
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

                // send organization update
                var currentClientOrgId = _mellatiaUserInfoService.CurrentSelectedOrganization?.Id;
                if (currentClientOrgId == null)
                {
                    return;
                }
                SendOrganizationUpdate(currentClientOrgId);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The metadata argument is not used. The context is read again from
        /// getMellatiaSavedContext.
        /// </summary>
        public void UpdateMellatiaSavedContext(MellatiaSavedContext metadata)
        {
            SendCurrentDocumentIdAndProjectId();
        }

        /// <summary>
        /// The ids are resent after the base has handled the file path request.
        /// </summary>
        protected override void HandleRequestFilePath(string jsonString, JsonSerializerSettings option)
        {
            base.HandleRequestFilePath(jsonString, option);
            SendCurrentDocumentIdAndProjectId();
            return;
        }

        /// <summary>
        /// The message is an object with Type and Data, serialized with CamelCaseIndented and
        /// executed between the two EasterEgg wrapper strings. A null context yields null ids.
        /// </summary>
        private void SendCurrentDocumentIdAndProjectId()
        {
            if (!_initializedWebView)
            {
                return;
            }
            var _ = _doc.GetDocumentText();
            var mellatiaSavedContext = getMellatiaSavedContext.Invoke();
            var responseData = new { DocumentId = mellatiaSavedContext?.DocumentId, ProjectId = mellatiaSavedContext?.ProjectId };
            var message = JsonConvert.SerializeObject(
                new { Type = EasterEgg.VnVkmuUrxgepmSeSBie(), Data = responseData }, SharedJsonSerializerSettings.CamelCaseIndented);
            ExecuteScript(EasterEgg.BnpkhdImJleGVjdXRpbmdTY3JpcHQifQ() + message + EasterEgg.BNagxeNraXB0RXhlY3V0ZSJ9());
        }

        /// <summary>
        /// With an uninitialized view or a null context, nothing is sent.
        /// </summary>
        private void SendDocumentName(MellatiaSavedContext? mellatiaSavedContext)
        {
            if (!_initializedWebView)
            {
                return;
            }
            if (mellatiaSavedContext == null)
            {
                return;
            }

            // CreatedAt is formatted to text using the format string from
            // EasterEgg.YuYyMy0wOS0xMVQfBxELG19PXEY, so the page receives a string rather than a
            // serialized date value.
            var responseData = new
            {
                ProjectId = mellatiaSavedContext.ProjectId,
                DocumentId = mellatiaSavedContext.DocumentId,
                CreatedAt = mellatiaSavedContext.CreatedAt.ToString(EasterEgg.YuYyMy0wOS0xMVQfBxELG19PXEY())
            };
            var message = JsonConvert.SerializeObject(
                new { Type = EasterEgg.VnVkmuUrxgepmSeSBhi(), Data = responseData }, SharedJsonSerializerSettings.CamelCaseIndented);
            ExecuteScript(EasterEgg.BnpkhdImJleGVjdXRpbmdTY3JpcHQifQ() + message + EasterEgg.BNagxeNraXB0RXhlY3V0ZSJ9());
        }
    }
}
