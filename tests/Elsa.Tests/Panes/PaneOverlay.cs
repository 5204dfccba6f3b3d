using System.Linq;
using System.Reflection;
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Tests.WebView;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Elsa.Tests.Panes;

/// <summary>
/// The page of the form a task pane keeps over itself: the pane builds the form when it is created
/// and keeps it to itself, so it is read from the pane's field.
/// </summary>
internal static class PaneOverlay
{
    public static CoreWebView2 PageOf(BaseTaskPane pane)
    {
        var form = (TaskPaneWebViewForm)typeof(BaseTaskPane)
            .GetField("_overlayForm", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(pane)!;
        var webView = form.Controls.OfType<WebView2>().Single();
        UiThread.PumpUntil(() => webView.CoreWebView2 != null);
        return webView.CoreWebView2!;
    }
}
