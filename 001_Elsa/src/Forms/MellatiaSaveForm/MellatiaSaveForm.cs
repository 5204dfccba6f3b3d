/*
 * Hosts a web page in a WebView form and relays messages between that page and the add-in. The
 * constructor captures the active document's operation service, then starts navigation to the
 * configured editable-forms URL. Incoming page messages go first to the shared dispatcher. Only
 * types the dispatcher does not handle fall through to local handlers, which reply by running
 * window.postMessageEvent in the page or raise OnSaveRequested. Clicking the element "clickForm"
 * raises OnClose.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Authentication.Cognito;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.Constants;
using Elsa.Forms.Messages;
using Elsa.Mellatia;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Elsa.UserId;

namespace Elsa.Forms.MellatiaSaveForm
{
    public class MellatiaSaveForm : BaseWebViewForm.BaseWebViewForm
    {
        /// <summary>
        /// Taken from the document that is active when the form is built and never refreshed, so
        /// the form stays bound to that document; may be null.
        /// </summary>
        private readonly IDocumentOperationService _inputDocumentService;
        private readonly IMellatiaUserInfoService _mellatiaUserInfoService;
        private readonly IMessageDispatcher _messageDispatcher;
        private readonly ITokenProvider _tokenProvider;
        private readonly IContainer? components;
        /// <summary>
        /// Shared by every instance and used for this class's own async work, separate from the
        /// catcher handed to the base form.
        /// </summary>
        private static readonly ExceptionCatcher _uiExceptionCatcher;
        static MellatiaSaveForm()
        {
            _uiExceptionCatcher = new ExceptionCatcher();
        }
        public MellatiaSaveForm(
         ExceptionCatcher exceptionCatcher,
         IMessageDispatcher messageDispatcher,
         ITokenProvider tokenProvider,
         IMellatiaUserInfoService mellatiaUserInfoService
     )
        : base(exceptionCatcher)
        {
            _messageDispatcher = messageDispatcher;
            _tokenProvider = tokenProvider;
            _mellatiaUserInfoService = mellatiaUserInfoService;
            // Assigned before InitializeComponent so every field is set before navigation work
            // begins.
            _inputDocumentService = DocumentContext.GetActiveDocumentOperationService();
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void InitializeThis()
        {
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Name = "MellatiaSaveForm";
            Text = "MellatiaSaveForm";
        }

        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = true;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        /// <summary>
        /// Async void, so the constructor does not wait for navigation to finish. Off the UI thread
        /// it re-invokes itself on the UI thread and leaves the current run. An empty or missing
        /// TaskPaneFormUrl setting leaves the page blank. Trailing '/' characters are trimmed
        /// before ApiPathConfig.EditableForms is appended, so a base URL written with or without a
        /// final slash gives the same result.
        /// </summary>
        private async void InitializeComponent()
        {
            await _uiExceptionCatcher.RunAsync(
                TraceEventNumber.InitializeComponent, async () =>
                {
                    if (InvokeRequired)
                    {
                        Invoke(new Action(InitializeComponent));
                        return;
                    }

                    var formUrl = ConfigurationManager.AppSettings[ConfigKey.TaskPaneFormUrl];

                    if (String.IsNullOrEmpty(formUrl))
                    {
                        return;
                    }

                    var url = formUrl.TrimEnd('/') + ApiPathConfig.EditableForms;
                    await NavigateTo(NavigationType.URL, url);
                }
            );
        }

        /// <summary>
        /// Tells the page that saving has ended, using the same postMessageEvent bridge as the
        /// other replies with an empty message object.
        /// </summary>
        public void SendSaveFinishedMessage()
        {
            var message = new
            {
                Type = MessageTypes.SaveFinished,
                Message = new { }
            };

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(
                message,
                SharedJsonSerializerSettings.CamelCaseIndented
            );

            ExecuteScript("window.postMessageEvent(" + json + ")");
        }
        /// <summary>
        /// Sends nothing when no organization is selected or its id is empty. A missing document
        /// service gives an empty file name. Every exception is swallowed, so the page gets no
        /// reply on failure.
        /// </summary>
        private void SendDocumentOrganizationInfo()
        {
            try
            {
                var organizationResult = _mellatiaUserInfoService.CurrentSelectedOrganization;
                var id = organizationResult?.Id;

                if (string.IsNullOrEmpty(id))
                {
                    return;
                }

                var currentFileName = _inputDocumentService?.GetFilename() ?? "";
                var organizationPayload = new
                {
                    OrganizationId = id,
                    CurrentFileName = currentFileName
                };

                var organizationInfoMessage = new
                {
                    Type = MessageTypes.DocumentOrganizationInfo,
                    Data = organizationPayload
                };

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(
                    organizationInfoMessage,
                    SharedJsonSerializerSettings.CamelCaseIndented
                );
                ExecuteScript("window.postMessageEvent(" + json + ")");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Echoes the caller's messageId so the page can match this reply to its request. Sends
        /// nothing when the provider has no token info.
        /// </summary>
        private void SendTokenInfo(int? messageId)
        {

            var tokenInfo = _tokenProvider.GetAuthTokenInfo();

            if (tokenInfo == null)
            {
                return;
            }


            var authToken = new
            {
                AccessToken = tokenInfo.AccessToken,
                IdToken = tokenInfo.IdToken,
                RefreshToken = tokenInfo.RefreshToken
            };

            var authMessage = new
            {
                Type = MessageTypes.AuthToken,
                MessageId = messageId,
                Payload = authToken
            };

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(
                authMessage,
                SharedJsonSerializerSettings.CamelCaseIndented
            );
            ExecuteScript("window.postMessageEvent(" + json + ")");

        }

        /// <summary>
        /// Only the element id "clickForm" closes the form; other clicks are ignored. OnClose is
        /// raised with null event args.
        /// </summary>
        protected override void BaseWebViewForm_Click(MouseEventData e)
        {
            if (e.ElementId == "clickForm")
            {
#pragma warning disable CA1416 // 이 호출 사이트는 플랫폼에서 호출할 수 없습니다.
                OnClose?.Invoke(this, null);
#pragma warning restore CA1416 // 이 호출 사이트는 플랫폼에서 호출할 수 없습니다.
            }

        }

        public override void MessageReceived(string jsonString)
        {
            var settings = SharedJsonSerializerSettings.UpperCaseIndented;
            // Incoming JSON is read with the upper-case settings, while outgoing replies use camel
            // case.
            var baseForm = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseMessageType>(jsonString, settings);
            if (baseForm == null)
            {
                return;
            }


            // When the document service is null, no message is handled at all. Local handling runs
            // only for messages the dispatcher reports it did not handle.
            if (_inputDocumentService != null &&
                !_messageDispatcher.Dispatch(baseForm, jsonString, SendMessage, _inputDocumentService))
            {
                // The handler runs in the background, so MessageReceived returns before any reply
                // is sent.
                _uiExceptionCatcher.RunAsyncInBackground(
                    TraceEventNumber.MessageReceived,
                    async () =>
                    {
                        if (baseForm.Type == MessageTypes.DocumentOrganizationInfo)
                        {
                            SendDocumentOrganizationInfo();
                        }
                        else if (baseForm.Type == MessageTypes.AuthToken)
                        {
                            var authMessage =
                                Newtonsoft.Json.JsonConvert.DeserializeObject<RequestTokenMessage>(jsonString,
                                    settings);
                            var messageId = authMessage?.Payload?.MessageId;
                            // A token request without a payload MessageId gets no reply, because
                            // the page could not match it.
                            if (messageId == null)
                            {
                                return;
                            }

                            SendTokenInfo(messageId);
                        }
                        else if (baseForm.Type == MessageTypes.RequestSaveDocumentInMellatia)
                        {
                            var saveMessage =
                                Newtonsoft.Json.JsonConvert.DeserializeObject<RequestSaveDocumentInMellatiaMessage>(
                                    jsonString, settings);

                            if (saveMessage?.Payload == null)
                            {
                                return;
                            }

                            // A save request with no subscriber is dropped without telling the
                            // page.
                            if (OnSaveRequested == null)
                            {
                                return;
                            }

#pragma warning disable CA1416 // 이 호출 사이트는 플랫폼에서 호출할 수 없습니다.
                            OnSaveRequested.Invoke(this, saveMessage.Payload);
#pragma warning restore CA1416 // 이 호출 사이트는 플랫폼에서 호출할 수 없습니다.
                        }

                        await Task.CompletedTask;
                    }
                );
            }


        }
        public event EventHandler<RequestSaveDocumentInMellatiaMessagePayload>? OnSaveRequested;

        public event EventHandler? OnClose;
    }
}
