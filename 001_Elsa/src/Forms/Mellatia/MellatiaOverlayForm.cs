/*
 * A task-pane form that hosts a WebView2 filling its client area and exposes that WebView to
 * callers. InitializeThis sets DPI-based scaling against a 96-DPI design baseline, and
 * InitializeWebView configures the control.
 */
#nullable enable
using Elsa.Forms.BaseWebViewForm;
using Elsa.Mellatia;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using JetBrains.Annotations;
using Microsoft.Web.WebView2.WinForms;

namespace Elsa.Forms.Mellatia;

[PublicAPI]
public sealed class MellatiaOverlayForm : TaskPaneWebViewForm
{
    public MellatiaOverlayForm(ExceptionCatcher exceptionCatcher) : base(exceptionCatcher)
    {
    }
    
    /// <summary>
    /// Exposes the base WebView so code outside the form can navigate it or run script in it
    /// directly.
    /// </summary>
    public WebView2 WebView => baseWebView;
    
    protected override void InitializeThis()
    {
        // With 96 DPI as the design baseline and Dpi mode, a 144-DPI display scales the form's
        // layout by 1.5.
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F); //https://learn.microsoft.com/en-us/dotnet/api/system.windows.forms.form.autoscaledimensions?view=windowsdesktop-8.0
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi; //https://learn.microsoft.com/en-us/dotnet/api/system.windows.forms.form.autoscalemode?view=windowsdesktop-8.0
        Name = "MellatiaOverlayForm";
        Text = "MellatiaOverlayForm";
    }
    
    protected override void InitializeWebView()
    {
        baseWebView.AllowExternalDrop = true;
        baseWebView.CreationProperties = null;
        baseWebView.DefaultBackgroundColor = System.Drawing.Color.White;
        baseWebView.Location = new System.Drawing.Point(-1, -1);
        baseWebView.Name = "webView21";
        baseWebView.TabIndex = 0;
        baseWebView.Dock = System.Windows.Forms.DockStyle.Fill; // Dock to the form
        baseWebView.ZoomFactor = 1D;
    }
}
