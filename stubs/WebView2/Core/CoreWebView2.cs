// Stand-in for Microsoft.Web.WebView2.Core.CoreWebView2 (WebView2 SDK). There is no browser engine
// behind it: it records what the host asks of the page (navigation, posted messages, scripts, document
// start scripts, virtual host folders, host objects), lets the caller raise WebMessageReceived and a
// navigation of the page's own (NavigationStarting) as the page would, and completes each navigation
// through NavigationCompleted.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>The page side of a <see cref="WinForms.WebView2"/> control.</summary>
    public class CoreWebView2
    {
        private readonly WinForms.WebView2 _owner;
        private readonly List<string> _postedWebMessages = new();
        private readonly List<string> _executedScripts = new();
        private readonly Dictionary<string, object> _hostObjects = new();
        private readonly List<string> _documentCreatedScripts = new();
        private readonly Dictionary<string, string> _virtualHostMappings = new(StringComparer.OrdinalIgnoreCase);

        internal CoreWebView2(WinForms.WebView2 owner)
        {
            _owner = owner;
        }

        /// <summary>Settings of this page.</summary>
        public CoreWebView2Settings Settings { get; } = new();

        /// <summary>The URI of the current page; "about:blank" after NavigateToString.</summary>
        public string Source { get; private set; } = "about:blank";

        /// <summary>Stand-in only: what the host posted to the page, in order.</summary>
        public IReadOnlyList<string> PostedWebMessages => _postedWebMessages;

        /// <summary>Stand-in only: the scripts the host asked the page to run, in order.</summary>
        public IReadOnlyList<string> ExecutedScripts => _executedScripts;

        /// <summary>Stand-in only: the objects the host gave to the page's script, by name.</summary>
        public IReadOnlyDictionary<string, object> HostObjects => _hostObjects;

        /// <summary>Stand-in only: the scripts to run at the start of every document, in order.</summary>
        public IReadOnlyList<string> DocumentCreatedScripts => _documentCreatedScripts;

        /// <summary>Stand-in only: the folder each virtual host name serves.</summary>
        public IReadOnlyDictionary<string, string> VirtualHostMappings => _virtualHostMappings;

        /// <summary>The page posted a message (window.chrome.webview.postMessage).</summary>
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

        /// <summary>The page is about to go to another address; a handler may cancel it.</summary>
        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;

        /// <summary>A navigation finished; raised after Navigate / NavigateToString has returned.</summary>
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        public void Navigate(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentException("The URI is empty.", nameof(uri));
            Source = uri;
            CompleteNavigationLater();
        }

        public void NavigateToString(string htmlContent)
        {
            Source = "about:blank";
            CompleteNavigationLater();
        }

        /// <summary>Posts a JSON message to the page; it is kept in <see cref="PostedWebMessages"/>.</summary>
        public void PostWebMessageAsJson(string webMessageAsJson)
        {
            _postedWebMessages.Add(webMessageAsJson);
        }

        /// <summary>Runs a script in the page. With no engine to run it, the result is JSON "null".</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            _executedScripts.Add(javaScript);
            return Task.FromResult("null");
        }

        /// <summary>
        /// Adds a script that runs at the start of every document loaded from now on, before the
        /// page's own scripts; the result is the script's id.
        /// </summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            if (javaScript is null)
                throw new ArgumentNullException(nameof(javaScript));
            _documentCreatedScripts.Add(javaScript);
            return Task.FromResult(_documentCreatedScripts.Count.ToString());
        }

        /// <summary>
        /// Serves <paramref name="folderPath"/> under https://<paramref name="hostName"/>/; a later
        /// mapping of the same host replaces the earlier one.
        /// </summary>
        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            if (string.IsNullOrEmpty(hostName))
                throw new ArgumentException("The host name is empty.", nameof(hostName));
            if (!Directory.Exists(folderPath))
                throw new DirectoryNotFoundException(folderPath);
            _virtualHostMappings[hostName] = folderPath;
        }

        /// <summary>Makes <paramref name="rawObject"/> reachable from the page's script under <paramref name="name"/>.</summary>
        public void AddHostObjectToScript(string name, object rawObject)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("The name is empty.", nameof(name));
            _hostObjects[name] = rawObject ?? throw new ArgumentNullException(nameof(rawObject));
        }

        /// <summary>
        /// Writes an image of the view, as large as the control, to <paramref name="imageStream"/>.
        /// No page is rendered here, so the image is the control's default background colour.
        /// </summary>
        public Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream)
        {
            if (imageStream is null)
                throw new ArgumentNullException(nameof(imageStream));
            int width = Math.Max(1, _owner.Width);
            int height = Math.Max(1, _owner.Height);
            using var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.Clear(_owner.DefaultBackgroundColor);
            bitmap.Save(imageStream, ImageFormat.Png);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stand-in only: raises <see cref="WebMessageReceived"/> as the page does when its script
        /// posts an object; <paramref name="webMessageAsJson"/> is that object as JSON.
        /// </summary>
        public void RaiseWebMessageReceived(string webMessageAsJson)
        {
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(Source, webMessageAsJson, null));
        }

        /// <summary>
        /// Stand-in only: raises <see cref="WebMessageReceived"/> as the page does when its script
        /// posts a string.
        /// </summary>
        public void RaiseWebMessageReceivedFromString(string message)
        {
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(Source, ToJsonString(message), message));
        }

        /// <summary>
        /// Stand-in only: the page goes to <paramref name="uri"/> itself (a link, a form, a redirect),
        /// as after the user acts in it: <see cref="NavigationStarting"/> is raised, and unless a
        /// handler cancels it the page goes there.
        /// </summary>
        public void RaiseNavigationStarting(string uri)
        {
            var args = new CoreWebView2NavigationStartingEventArgs(uri);
            NavigationStarting?.Invoke(this, args);
            if (args.Cancel)
                return;
            Source = uri;
            CompleteNavigationLater();
        }

        /// <summary>
        /// The event comes back on the caller's synchronization context (the UI thread's message
        /// loop), as a browser's does, so a handler attached just after the navigation call sees it.
        /// </summary>
        private void CompleteNavigationLater()
        {
            var context = SynchronizationContext.Current;
            if (context != null)
                context.Post(_ => RaiseNavigationCompleted(), null);
            else
                ThreadPool.QueueUserWorkItem(_ => RaiseNavigationCompleted());
        }

        private void RaiseNavigationCompleted()
        {
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
        }

        private static string ToJsonString(string value)
        {
            var sb = new StringBuilder(value.Length + 2);
            sb.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }
    }
}
