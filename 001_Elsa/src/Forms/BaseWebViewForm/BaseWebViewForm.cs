using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Elsa.Forms.BaseWebViewForm
{
    /// <summary>
    /// Base of every form that shows a web page of the add-in. It creates the WebView2 control
    /// (baseWebView), lets the subclass set up the control and the form, loads the page, and hands
    /// each message the page posts to <see cref="MessageReceived"/>; the page's mouse events go to
    /// <see cref="BaseWebViewForm_MouseDown"/> and <see cref="BaseWebViewForm_Click"/> instead.
    /// </summary>
    public abstract class BaseWebViewForm : Form
    {
        /// <summary>
        /// Caption a form may show when it has no title of its own.
        /// </summary>
        protected const string BaseWebViewFormName = nameof(BaseWebViewForm);

        /// <summary>
        /// The add-in's folder for the pages it downloads, under the build folder while debugging.
        /// </summary>
        protected const string ElsaDownloadDirName = Services.AppAdaptor.AppAdaptor.AppName;

        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int HTCAPTION = 2;

        /// <summary>
        /// Scripts registered since the last navigation; they are added to the page before it
        /// navigates, so they run at the start of every document from then on.
        /// </summary>
        private readonly List<string> _pendingDocumentStartScripts = new();

        /// <summary>
        /// The UI thread's context, taken when the form is created; null when the form was made on
        /// a thread without one.
        /// </summary>
        private readonly SynchronizationContext? _winFormsSc;

        private CoreWebView2? _attachedCore;

        /// <summary>
        /// The control showing the page. The subclass sets it up in <see cref="InitializeWebView"/>.
        /// </summary>
        protected WebView2 baseWebView;

        /// <summary>
        /// Logs under the form's class name.
        /// </summary>
        protected readonly ILogger? _logger;

        /// <param name="exceptionCatcher">Catches what handling a page message throws.</param>
        /// <param name="cornerRadius">Radius in pixels of the window's rounded corners; 0 keeps them square.</param>
        protected BaseWebViewForm(ExceptionCatcher exceptionCatcher, int cornerRadius = 0)
        {
            ExceptionCatcher = exceptionCatcher;
            CornerRadius = cornerRadius;
            _logger = ElsaLogger.Instance.CreateLogger(GetType().Name);
            // Creating the form installs the WinForms context on this thread.
            _winFormsSc = SynchronizationContext.Current as WindowsFormsSynchronizationContext;
            InitializeComponent();
        }

        /// <param name="exceptionCatcher">Catches what handling a page message throws.</param>
        /// <param name="office">The Office application the form is made for.</param>
        protected BaseWebViewForm(ExceptionCatcher exceptionCatcher, SupportedOffice office)
            : this(exceptionCatcher)
        {
            Office = office;
        }

        protected ExceptionCatcher ExceptionCatcher { get; }

        protected int CornerRadius { get; }

        protected SupportedOffice Office { get; } = SupportedOffice.Word;

        /// <summary>
        /// Sets up the form itself (name, caption, scaling, size). Called once, from the base
        /// constructor, after <see cref="InitializeWebView"/>.
        /// </summary>
        protected abstract void InitializeThis();

        /// <summary>
        /// Sets up baseWebView once it is created. Called once, from the base constructor.
        /// </summary>
        protected abstract void InitializeWebView();

        /// <summary>
        /// A message the page posted, as JSON text. A form that does not override it ignores the
        /// page's messages.
        /// </summary>
        public virtual void MessageReceived(string jsonString)
        {
        }

        /// <summary>
        /// The page reported a mouse press. A press on the page's title element moves the window,
        /// as a press on a caption bar does.
        /// </summary>
        protected virtual void BaseWebViewForm_MouseDown(MouseEventData e)
        {
            if (e.ElementId != ElsaWebView2Constant.TitleElementId || !TopLevel || !IsHandleCreated)
            {
                return;
            }

            Win32.ReleaseCapture();
            Win32.SendMessage(Handle, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, IntPtr.Zero);
        }

        /// <summary>
        /// The page reported a click. Nothing is done unless a subclass overrides it.
        /// </summary>
        protected virtual void BaseWebViewForm_Click(MouseEventData e)
        {
        }

        protected ILogger? GetLogger() => _logger;

        /// <summary>
        /// Queues <paramref name="action"/> on the UI thread's context the form was created with;
        /// with no such context it runs at once.
        /// </summary>
        protected void RunOnWinFormsSc(Action action)
        {
            if (_winFormsSc is null)
            {
                action();
                return;
            }

            _winFormsSc.Post(_ => action(), null);
        }

        /// <summary>
        /// Registers a script that runs at the start of every document the page loads from the next
        /// <see cref="NavigateTo"/> on, before the page's own scripts.
        /// </summary>
        protected void RegisterDocumentStartScript(string script)
        {
            _pendingDocumentStartScripts.Add(script);
        }

        /// <summary>
        /// The start-up script telling the page who the user is, whether telemetry is on and the
        /// add-in's version: it sets window.elsaSettings.
        /// </summary>
        protected static string BuildInitScript(UserId.UserId userId, FormSettings settings)
        {
            var initData = new
            {
                userId = userId?.ToString(),
                isOtelEnabled = settings?.IsOtelEnabled ?? false,
                isSentryEnabled = settings?.IsSentryEnabled ?? false,
                version = settings?.Version ?? string.Empty
            };
            var json = JsonConvert.SerializeObject(initData, Formatting.None);
            return $"window.{ElsaWebView2Constant.InitScriptGlobalName} = {json};";
        }

        /// <summary>
        /// Puts the start-up script into <paramref name="html"/>, first thing in its head (or at the
        /// very start when it has none), for pages loaded as markup.
        /// </summary>
        protected static string _injectInitScript(UserId.UserId userId, string html, FormSettings settings)
        {
            var scriptTag = "<script>" + BuildInitScript(userId, settings) + "</script>";
            var head = Regex.Match(html, @"<head(\s[^>]*)?>", RegexOptions.IgnoreCase);
            return head.Success
                ? html.Insert(head.Index + head.Length, scriptTag)
                : scriptTag + html;
        }

        /// <summary>
        /// Loads a page and completes when it has loaded. <paramref name="target"/> is markup, a
        /// URL, or a path: an http(s) URL or an absolute path is loaded as it is; a relative path
        /// is taken under the add-in's folder, served from https://app.local/ when
        /// <paramref name="useVirtualHost"/> is true and as a file otherwise.
        /// </summary>
        protected async Task NavigateTo(NavigationType navigationType, string target, bool useVirtualHost = true)
        {
            var core = await EnsureCoreWebView2Async();
            var completed = new TaskCompletionSource<bool>();

            void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
            {
                core.NavigationCompleted -= OnNavigationCompleted;
                completed.TrySetResult(true);
            }

            core.NavigationCompleted += OnNavigationCompleted;
            switch (navigationType)
            {
                case NavigationType.Html:
                    core.NavigateToString(target);
                    break;
                case NavigationType.URL:
                    core.Navigate(target);
                    break;
                default:
                    core.Navigate(ResolvePath(core, target, useVirtualHost));
                    break;
            }

            _logger?.LogInformation("{Form} navigating ({Type}) to {Source}", GetType().Name, navigationType, core.Source);
            await completed.Task;
        }

        /// <summary>
        /// Runs a script in the page without waiting for it. Dropped, with a warning, while the page
        /// does not exist yet.
        /// </summary>
        protected void ExecuteScript(string script)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => ExecuteScript(script)));
                return;
            }

            if (baseWebView?.CoreWebView2 is null)
            {
                _logger?.LogWarning("{Form}: script dropped, the page is not created yet", GetType().Name);
                return;
            }

            _ = baseWebView.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Posts <paramref name="message"/> (JSON text) to the page, which receives it as an object
        /// through window.chrome.webview's message event. Dropped, with a warning, while the page
        /// does not exist yet.
        /// </summary>
        protected void SendMessage(string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SendMessage(message)));
                return;
            }

            var core = baseWebView?.CoreWebView2;
            if (core is null)
            {
                _logger?.LogWarning("{Form}: message dropped, the page is not created yet", GetType().Name);
                return;
            }

            core.PostWebMessageAsJson(message);
        }

        /// <summary>
        /// Posts <paramref name="message"/>, serialized as it is, to the page.
        /// </summary>
        protected Task SendMessageAsync(object message)
        {
            return PostMessageToWebViewAsync(message);
        }

        /// <summary>
        /// Posts <paramref name="message"/>, serialized as it is, to the page; completes once it is
        /// posted on the UI thread.
        /// </summary>
        protected Task PostMessageToWebViewAsync(object message)
        {
            var json = JsonConvert.SerializeObject(message);
            if (!InvokeRequired)
            {
                SendMessage(json);
                return Task.CompletedTask;
            }

            var posted = new TaskCompletionSource<bool>();
            BeginInvoke(new Action(() =>
            {
                SendMessage(json);
                posted.TrySetResult(true);
            }));
            return posted.Task;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ApplyCornerRadius();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ApplyCornerRadius();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _attachedCore is not null)
            {
                _attachedCore.WebMessageReceived -= OnWebMessageReceived;
                _attachedCore = null;
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            baseWebView = new WebView2();
            SuspendLayout();
            InitializeWebView();
            InitializeThis();
            Controls.Add(baseWebView);
            ResumeLayout(false);
        }

        /// <summary>
        /// Creates the page on first use, starts listening to its messages and adds the registered
        /// start scripts.
        /// </summary>
        private async Task<CoreWebView2> EnsureCoreWebView2Async()
        {
            await baseWebView.EnsureCoreWebView2Async();
            var core = baseWebView.CoreWebView2!;
            if (_attachedCore != core)
            {
                core.WebMessageReceived += OnWebMessageReceived;
                _attachedCore = core;
            }

            while (_pendingDocumentStartScripts.Count > 0)
            {
                var script = _pendingDocumentStartScripts[0];
                _pendingDocumentStartScripts.RemoveAt(0);
                await core.AddScriptToExecuteOnDocumentCreatedAsync(script);
            }

            return core;
        }

        private static string ResolvePath(CoreWebView2 core, string path, bool useVirtualHost)
        {
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return path;
            }

            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var queryStart = path.IndexOf('?');
            var filePart = queryStart < 0 ? path : path.Substring(0, queryStart);
            var query = queryStart < 0 ? string.Empty : path.Substring(queryStart);
            string relative;
            if (filePart.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
            {
                relative = filePart.Substring(baseDirectory.Length);
            }
            else if (IsAbsolutePath(filePart))
            {
                return new Uri(filePart).AbsoluteUri + query;
            }
            else
            {
                relative = filePart;
            }

            relative = relative.Replace('\\', '/').TrimStart('/');
            if (!useVirtualHost)
            {
                return new Uri(Path.Combine(baseDirectory, relative)).AbsoluteUri + query;
            }

            core.SetVirtualHostNameToFolderMapping(ElsaWebView2Constant.VirtualHostName, baseDirectory,
                CoreWebView2HostResourceAccessKind.Allow);
            return $"https://{ElsaWebView2Constant.VirtualHostName}/{relative}{query}";
        }

        /// <summary>
        /// A path of the file system. "/index.html" is rooted in the current drive only (Windows)
        /// or in the root folder (Unix), and means a page in the add-in's folder.
        /// </summary>
        private static bool IsAbsolutePath(string path)
        {
            if (!Path.IsPathRooted(path))
            {
                return false;
            }

            if (Path.DirectorySeparatorChar == '\\')
            {
                return (Path.GetPathRoot(path)?.Length ?? 0) > 1;
            }

            var folder = Path.GetDirectoryName(path);
            return !string.IsNullOrEmpty(folder) && folder != "/" && Directory.Exists(folder);
        }

        /// <summary>
        /// Reads what the page posted: a string is taken as the JSON it holds, anything else as
        /// its JSON. Mouse events go to their handlers, every other message to MessageReceived.
        /// </summary>
        private void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            string json;
            try
            {
                json = e.TryGetWebMessageAsString();
            }
            catch (ArgumentException)
            {
                json = e.WebMessageAsJson;
            }

            ExceptionCatcher.Run(nameof(MessageReceived), () =>
            {
                if (!TryDispatchMouseEvent(json))
                {
                    MessageReceived(json);
                }
            });
        }

        private bool TryDispatchMouseEvent(string json)
        {
            JObject? message;
            try
            {
                message = JToken.Parse(json) as JObject;
            }
            catch (JsonException)
            {
                return false;
            }

            var type = (string?)message?.GetValue("type", StringComparison.OrdinalIgnoreCase);
            if (type != ElsaWebView2Constant.MouseDownEventType && type != ElsaWebView2Constant.ClickEventType)
            {
                return false;
            }

            var mouseEvent = message!.ToObject<MouseEventData>();
            if (mouseEvent is null)
            {
                return false;
            }

            if (type == ElsaWebView2Constant.MouseDownEventType)
            {
                BaseWebViewForm_MouseDown(mouseEvent);
            }
            else
            {
                BaseWebViewForm_Click(mouseEvent);
            }

            return true;
        }

        /// <summary>
        /// Clips the window to a rectangle with rounded corners of <see cref="CornerRadius"/>.
        /// </summary>
        private void ApplyCornerRadius()
        {
            if (CornerRadius <= 0 || !IsHandleCreated || !TopLevel || Width <= 0 || Height <= 0)
            {
                return;
            }

            var diameter = Math.Min(CornerRadius * 2, Math.Min(Width, Height));
            using var path = new GraphicsPath();
            path.AddArc(0, 0, diameter, diameter, 180, 90);
            path.AddArc(Width - diameter, 0, diameter, diameter, 270, 90);
            path.AddArc(Width - diameter, Height - diameter, diameter, diameter, 0, 90);
            path.AddArc(0, Height - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            var oldRegion = Region;
            Region = new Region(path);
            oldRegion?.Dispose();
        }
    }
}
