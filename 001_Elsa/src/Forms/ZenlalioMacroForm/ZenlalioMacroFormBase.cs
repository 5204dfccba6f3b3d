/*
 * Hosts a WebView page for one macro dialog and routes the JSON messages the page posts. The
 * constructor stores its inputs and starts initAsync, which registers two document-start scripts
 * and navigates to the page file; the second script turns 'command' messages posted by the page
 * into typed messages. MessageReceived reads only the type field and handles ready, close and the
 * help bubble itself. Every other type goes, with the raw JSON, to the subclass's HandleMessage,
 * which reads its body through DeserializePayload and reports the outcome as a toast through
 * SendCompleted or SendError.
 */
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using Elsa.Windows;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Elsa.Forms.ZenlalioMacroForm
{
    public abstract class ZenlalioMacroFormBase : BaseWebViewForm.BaseWebViewForm
    {
        /// <summary>
        /// Completed when the page posts "ready"; TrySetResult keeps a second ready message from
        /// throwing.
        /// </summary>
        protected readonly TaskCompletionSource<bool> Ready = new TaskCompletionSource<bool>();
        protected readonly IZenlalioMacroService Service;
        protected readonly FormSettings Settings;
        protected readonly UserId.UserId UserId;

        private readonly ZenlalioHelpPopupController _helpPopupController;
        private readonly string _htmlFileName;

        protected ZenlalioMacroFormBase(
            UserId.UserId userId,
            IZenlalioMacroService service,
            FormSettings settings,
            ExceptionCatcher exceptionCatcher,
            string htmlFileName,
            string windowTitle) : base(exceptionCatcher, 8)
        {
            UserId = userId;
            Service = service;
            Settings = settings;
            _htmlFileName = htmlFileName;
            Text = windowTitle;

            // The lambda reads baseWebView each time the controller calls it, not once here.
            _helpPopupController = new ZenlalioHelpPopupController(() => baseWebView);
            // Frees the help popup together with the form.
            FormClosed += OnFormClosedDisposeHelpPopup;

            // Not awaited: the constructor returns while the scripts are registered and the page
            // loads, and any exception there is dropped inside initAsync.
            initAsync();
        }

        /// <summary>
        /// true のとき、外側にネイティブのシェル Form（枠・ヘッダなし）を生成し、
        /// 中身としてこのクラスを非トップレベルで埋め込む。
        /// </summary>
        public virtual bool UsesReactShell => false;

        /// <summary>
        /// シェル Form のクライアント領域の目安サイズ（論理 96dpi 基準）。
        /// </summary>
        public virtual System.Drawing.Size DesiredShellClientSize => new System.Drawing.Size(920, 760);

        private void OnFormClosedDisposeHelpPopup(object sender, FormClosedEventArgs e)
        {
            _helpPopupController.Dispose();
        }

        /// <summary>
        /// Uses the same 920x760 as the default DesiredShellClientSize; the shell sets MinimumSize
        /// back to empty when it embeds this form.
        /// </summary>
        protected override void InitializeThis()
        {
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(920, 760);
            MinimumSize = new System.Drawing.Size(920, 760);
        }

        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = false;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = System.Drawing.Color.White;
            baseWebView.Location = new System.Drawing.Point(-1, -1);
            baseWebView.Name = "baseWebView";
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
        }

        /// <summary>
        /// The JSON is parsed here as an envelope only to read the type; subclasses parse it again
        /// as their payload type through DeserializePayload, with the same settings.
        /// </summary>
        public override void MessageReceived(string jsonString)
        {
            var settings = CreateJsonSettings();
            var baseMessage = JsonConvert.DeserializeObject<ZenlalioMessageEnvelope>(jsonString, settings);

            // A null result, for example from the JSON literal null, is ignored.
            if (baseMessage is null)
            {
                return;
            }

            // Exceptions from any handler stop here and are not passed on to the caller, including
            // those the subclasses rethrow after showing an error toast.
            try
            {
                switch (baseMessage.Type)
                {
                    // The page has signalled that it can receive messages, so the subclass's
                    // initial message is sent only now; the base SendInitializeMessage sends
                    // nothing.
                    case "ready":
                        Ready.TrySetResult(true);
                        SendInitializeMessage();
                        break;
                    case "close":
                        Close();
                        break;
                    case "helpBubble:show":
                        // The controller gets the raw JSON, since the envelope keeps only the
                        // type.
                        _helpPopupController.HandleShowMessage(jsonString);
                        break;
                    case "helpBubble:hide":
                        _helpPopupController.HandleHideMessage();
                        break;
                    // Also reached by the types the injected script produces that are not listed
                    // here, such as dragStart, logShow and result:copy; each subclass shown acts
                    // only on its own submit type.
                    default:
                        HandleMessage(baseMessage.Type, jsonString, settings);
                        break;
                }
            }
            catch (Exception)
            {
                // 例外はここで握る。Word プロセスへの反射的な飛散を防ぐ。
            }
        }

        /// <summary>
        /// When the page reports a mouse-down on the element with id "title" and this form sits
        /// inside a borderless shell, the drag is handed to the parent form; in every other case
        /// the base handling runs.
        /// </summary>
        protected override void BaseWebViewForm_MouseDown(MouseEventData e)
        {
            // 枠・ヘッダなしシェル（React 使用）のときはヘッダの title → ドラッグで移動
            if (e.ElementId == "title" && UsesReactShell)
            {
                var parent = ParentForm;
                if (parent is not null && !parent.IsDisposed && parent.IsHandleCreated)
                {
                    // Releasing capture and sending a caption click to the parent makes the system
                    // move the parent window as if its own title bar were dragged.
                    Win32.ReleaseCapture();
                    Win32.SendMessage(parent.Handle, 0x00A1 /*WM_NCLBUTTONDOWN*/, (IntPtr)2 /*HTCAPTION*/, IntPtr.Zero);
                    return;
                }
            }

            base.BaseWebViewForm_MouseDown(e);
        }

        /// <summary>
        /// Called after the page posts "ready"; subclasses override it to push starting data to the
        /// page.
        /// </summary>
        protected virtual void SendInitializeMessage()
        {
        }

        protected void SendCompleted(string message)
        {
            ShowToast(message, Toast.ToastKind.Success);
        }

        /// <summary>
        /// Reads the whole message again as an envelope with a typed payload, e.g.
        /// {"type":"...","payload":{...}}; returns null when the JSON is null or has no payload.
        /// </summary>
        protected TPayload? DeserializePayload<TPayload>(string jsonString, JsonSerializerSettings jsonSettings) where TPayload : class
        {
            var message = JsonConvert.DeserializeObject<ZenlalioPayloadMessage<TPayload>>(jsonString, jsonSettings);
            return message?.Payload;
        }

        protected void SendError(string message)
        {
            ShowToast(message, Toast.ToastKind.Error);
        }

        /// <summary>
        /// Null or empty messages show nothing. The toast is posted to the add-in dispatcher and
        /// shown on whichever window is active when it runs; with no active window nothing appears,
        /// and failures at either step are swallowed.
        /// </summary>
        private void ShowToast(string message, Toast.ToastKind kind)
        {
            if (string.IsNullOrEmpty(message)) return;
            try
            {
                Globals.ThisAddIn.GetAddinDispatcherService().Dispatcher.PostAsync(() =>
                {
                    try
                    {
                        var window = Globals.ThisAddIn.GetAppAdaptor()?.TryGetActiveWindow();
                        if (window is not null)
                        {
                            Services.ToastService.ToastService.GetInstance().Show(window, message, kind);
                        }
                    }
                    catch (Exception)
                    {
                        // 通知は best-effort。失敗してもマクロの成否には影響させない。
                    }
                });
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Only the type is read here; other properties in the JSON are ignored during this parse.
        /// </summary>
        public class ZenlalioMessageEnvelope
        {
            public string Type { get; set; } = string.Empty;
        }

        public sealed class ZenlalioPayloadMessage<TPayload> : ZenlalioMessageEnvelope where TPayload : class
        {
            public TPayload? Payload { get; set; }
        }

        /// <summary>
        /// Both scripts run at the start of every document load, before the page's own scripts; the
        /// common script is registered after the one built from the user id and settings.
        /// </summary>
        private async void initAsync()
        {
            try
            {
                RegisterDocumentStartScript(BuildInitScript(UserId, Settings));
                RegisterDocumentStartScript(BuildZenlalioCommonScript());

                await NavigateTo(NavigationType.Path, BuildHtmlPath(), false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Picks the page location from two checks. In a normal run, a name starting with "http"
        /// (which includes "https") is used as given, and any other name becomes the app base
        /// directory plus web/ZenlalioMacroForm/dist/&lt;name&gt;. With a debugger attached, a
        /// relative path is returned instead, e.g. "property_form.html" becomes
        /// web/ZenlalioMacroForm/dist/property_form.html.
        /// </summary>
        private string BuildHtmlPath()
        {
            var alreadyFullPath = _htmlFileName.StartsWith("http", StringComparison.Ordinal);
            if (Debugger.IsAttached)
            {
                return alreadyFullPath
                    ? Path.Combine("web", "ZenlalioMacroForm", _htmlFileName)
                    : Path.Combine("web", "ZenlalioMacroForm", "dist", _htmlFileName);
            }

            return alreadyFullPath
                ? _htmlFileName
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web", "ZenlalioMacroForm", "dist", _htmlFileName);
        }

        private static JsonSerializerSettings CreateJsonSettings() => SharedJsonSerializerSettings.CamelCase;

        /// <summary>
        /// Returns a script that wraps chrome.webview.postMessage once per page; the
        /// __elsaZenlalioCommandPatched flag makes a second run leave the first wrapper in place. A
        /// message of type 'command' whose command is one of the six listed is replaced by a typed
        /// message. x and y are copied as posted, and the other fields are read from PascalCase
        /// names with type checks. E.g. {type:'command', command:'result:copy', Text:5} becomes
        /// {type:'result:copy', text:''}. Any other message passes through unchanged.
        /// </summary>
        private static string BuildZenlalioCommonScript()
        {
            return @"
(function () {
    if (!window.chrome || !window.chrome.webview || window.chrome.webview.__elsaZenlalioCommandPatched) {
        return;
    }

    window.chrome.webview.__elsaZenlalioCommandPatched = true;
    const originalPostMessage = window.chrome.webview.postMessage.bind(window.chrome.webview);
    window.chrome.webview.postMessage = function (message) {
        if (message && message.type === 'command') {
            switch (message.command) {
                case 'dragStart':
                    originalPostMessage({ type: 'dragStart' });
                    return;
                case 'helpBubble:show':
                    originalPostMessage({
                        type: 'helpBubble:show',
                        payload: { x: message.x, y: message.y, html: message.Html }
                    });
                    return;
                case 'helpBubble:hide':
                    originalPostMessage({ type: 'helpBubble:hide' });
                    return;
                case 'logShow':
                    originalPostMessage({
                        type: 'logShow',
                        keep: !!message.Keep,
                        hasStart: !!message.HasStart,
                        hasEnd: !!message.HasEnd,
                        kind: typeof message.Kind === 'string' ? message.Kind : null,
                        positionRatio: typeof message.PositionRatio === 'number' ? message.PositionRatio : null
                    });
                    return;
                case 'logDispose':
                    originalPostMessage({ type: 'logDispose' });
                    return;
                case 'result:copy':
                    originalPostMessage({
                        type: 'result:copy',
                        text: typeof message.Text === 'string' ? message.Text : ''
                    });
                    return;
            }
        }

        return originalPostMessage(message);
    };
})();
";
        }

        /// <summary>
        /// Receives each type that MessageReceived does not handle itself, with the raw JSON and
        /// the settings to pass to DeserializePayload; exceptions thrown here are swallowed by
        /// MessageReceived.
        /// </summary>
        protected abstract void HandleMessage(string messageType, string jsonString, JsonSerializerSettings jsonSettings);
    }
}
