// Stand-in for the WebView2 SDK's event arguments Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs
// CoreWebView2NavigationStartingEventArgs and CoreWebView2NavigationCompletedEventArgs.
using System;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>A message the page posted to the host.</summary>
    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string? _webMessageAsString;

        internal CoreWebView2WebMessageReceivedEventArgs(string source, string webMessageAsJson, string? webMessageAsString)
        {
            Source = source;
            WebMessageAsJson = webMessageAsJson;
            _webMessageAsString = webMessageAsString;
        }

        /// <summary>The URI of the page that posted the message.</summary>
        public string Source { get; }

        /// <summary>The message as JSON.</summary>
        public string WebMessageAsJson { get; }

        /// <summary>The message when the page posted a string; throws ArgumentException when it posted anything else.</summary>
        public string TryGetWebMessageAsString()
        {
            return _webMessageAsString ?? throw new ArgumentException("The web message is not a string.");
        }
    }

    /// <summary>A navigation about to start.</summary>
    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        /// <summary>The address the page is going to.</summary>
        public string Uri { get; }

        /// <summary>Set by a handler to keep the page where it is.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>A navigation finished.</summary>
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
    }
}
