using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Newtonsoft.Json;
using System.Drawing;
using System.Windows.Forms;

namespace Elsa.Forms.BaseWebViewForm
{
    /// <summary>
    /// Base of the pane forms that show one page of the add-in for one document (check, outline,
    /// comment list, Hlink list): it loads the page with the start script, hands each page message
    /// to the shared dispatcher first (when made with them) and passes the ones it does not take to
    /// <see cref="HandleMessage"/>.
    /// </summary>
    public abstract class PageTaskPaneForm : TaskPaneWebViewForm
    {
        /// <summary>
        /// Sent to the page when its document can be read again, and when it cannot.
        /// </summary>
        public const string DocumentValidMessageType = "document_valid";
        public const string DocumentInvalidMessageType = "document_invalid";

        /// <param name="pagePath">The page, relative to the add-in's folder, with its route as the query.</param>
        protected PageTaskPaneForm(
            UserId.UserId userId,
            FormSettings settings,
            IDocumentOperationService documentOperationService,
            IMessageDispatcher messageDispatcher,
            ExceptionCatcher exceptionCatcher,
            string pagePath) : base(exceptionCatcher)
        {
            DocumentOperationService = documentOperationService;
            MessageDispatcher = messageDispatcher;
            RegisterDocumentStartScript(BuildInitScript(userId, settings));
            LoadPage(pagePath);
        }

        /// <summary>
        /// A page loaded without the start script and with no shared dispatcher: each of its
        /// messages goes to <see cref="HandleMessage"/>.
        /// </summary>
        protected PageTaskPaneForm(ExceptionCatcher exceptionCatcher, string pagePath) : base(exceptionCatcher)
        {
            LoadPage(pagePath);
        }

        /// <summary>
        /// The document the dispatcher works on.
        /// </summary>
        protected virtual IDocumentOperationService DocumentOperationService { get; }

        protected IMessageDispatcher? MessageDispatcher { get; }

        protected override void InitializeThis()
        {
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = GetType().Name;
            Text = Name;
        }

        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = false;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        public override void MessageReceived(string jsonString)
        {
            var message = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, SharedJsonSerializerSettings.UpperCase);
            if (message?.Type is null)
            {
                return;
            }

            if (MessageDispatcher?.Dispatch(message, jsonString, SendMessage, DocumentOperationService) == true)
            {
                return;
            }

            HandleMessage(message.Type, jsonString);
        }

        /// <summary>
        /// Tells the page whether its document can be read (see
        /// <see cref="DocumentValidMessageType"/>).
        /// </summary>
        public void SendDocumentState(bool valid)
        {
            Send(valid ? DocumentValidMessageType : DocumentInvalidMessageType, null);
        }

        /// <summary>
        /// A page message the dispatcher did not take. Nothing is done unless a form overrides it.
        /// </summary>
        protected virtual void HandleMessage(string messageType, string jsonString)
        {
        }

        /// <summary>
        /// The page has loaded: what the form keeps for it can be sent now. Nothing is done unless
        /// a form overrides it.
        /// </summary>
        protected virtual void OnPageLoaded()
        {
        }

        /// <summary>
        /// Posts {type, payload} to the page, in camel case as the dispatcher answers.
        /// </summary>
        protected void Send(string type, object? payload)
        {
            SendMessage(JsonConvert.SerializeObject(new { type, payload }, SharedJsonSerializerSettings.CamelCase));
        }

        private async void LoadPage(string pagePath)
        {
            await ExceptionCatcher.RunAsync(nameof(LoadPage), async () =>
            {
                await NavigateTo(NavigationType.Path, pagePath);
                OnPageLoaded();
            });
        }
    }
}
