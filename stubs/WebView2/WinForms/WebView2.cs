// Stand-in for Microsoft.Web.WebView2.WinForms.WebView2 (WebView2 SDK), the WinForms control that
// hosts a page. The Edge WebView2 runtime does not exist here: the control's CoreWebView2 is the
// stand-in page of Core/CoreWebView2.cs.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    /// <summary>A control showing one web page.</summary>
    public class WebView2 : Control
    {
        /// <summary>The page; null until <see cref="EnsureCoreWebView2Async"/> has completed.</summary>
        public CoreWebView2? CoreWebView2 { get; private set; }

        /// <summary>How the environment is created when none is passed to EnsureCoreWebView2Async.</summary>
        public CoreWebView2CreationProperties? CreationProperties { get; set; }

        /// <summary>The colour shown where the page draws nothing.</summary>
        public Color DefaultBackgroundColor { get; set; } = Color.White;

        /// <summary>The page's zoom; 1 is 100 %.</summary>
        public double ZoomFactor { get; set; } = 1.0;

        /// <summary>Files dragged from outside may be dropped on the page.</summary>
        public bool AllowExternalDrop { get; set; } = true;

        /// <summary>The page is about to go to another address; the sender is this control.</summary>
        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;

        /// <summary>A navigation of the page finished; the sender is this control.</summary>
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        /// <summary>Creates the page once; later calls return at once.</summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(WebView2));
            if (CoreWebView2 is null)
            {
                var core = new CoreWebView2(this);
                core.NavigationStarting += (_, e) => NavigationStarting?.Invoke(this, e);
                core.NavigationCompleted += (_, e) => NavigationCompleted?.Invoke(this, e);
                CoreWebView2 = core;
            }
            return Task.CompletedTask;
        }

        /// <summary>Runs a script in the page; throws until the page exists.</summary>
        public Task<string> ExecuteScriptAsync(string script)
        {
            if (CoreWebView2 is null)
                throw new InvalidOperationException("The instance of CoreWebView2 is uninitialized and unable to complete this operation.");
            return CoreWebView2.ExecuteScriptAsync(script);
        }
    }
}
