// Stand-in for the WebView2 SDK types Microsoft.Web.WebView2.Core.CoreWebView2CapturePreviewImageFormat,
// CoreWebView2CreationProperties, CoreWebView2Environment and CoreWebView2HostResourceAccessKind, as far
// as the add-in names them.
namespace Microsoft.Web.WebView2.Core
{
    /// <summary>The image format of CapturePreviewAsync.</summary>
    public enum CoreWebView2CapturePreviewImageFormat
    {
        Png,
    }

    /// <summary>How a WebView2 control creates its environment; the add-in leaves it null.</summary>
    public class CoreWebView2CreationProperties
    {
    }

    /// <summary>The browser environment a control runs in; the add-in passes null for the default.</summary>
    public class CoreWebView2Environment
    {
    }

    /// <summary>What pages of other origins may load from a virtual host's folder.</summary>
    public enum CoreWebView2HostResourceAccessKind
    {
        Deny,
        Allow,
        DenyCors,
    }
}
