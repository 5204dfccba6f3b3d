/*
 * A Mellatia task pane routed to article search that also answers the page's request for the
 * current organization. Initialization runs the base setup, waits until the base reports the
 * WebView ready, then subscribes to web messages; disposal unsubscribes before the base releases
 * its resources. Only MyOrganizationRequestMessage is handled, and it gets a reply only when an
 * organization is selected.
 */
#nullable enable
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Authentication.Cognito;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Mellatia;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.DocumentOperationService;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;

namespace Elsa.Forms.Mellatia;

[PublicAPI]
public class ArticleSearch : MellatiaTaskPaneBase
{
    public ArticleSearch(UserId.UserId userId, ExceptionCatcher exceptionCatcher, IMessageDispatcher messageDispatcher,
        ITokenProvider tokenProvider, IDocumentOperationService documentOperationService, IMellatiaUserInfoService mellatiaUserInfoService, int hostWindowHwnd) : base(userId,
        exceptionCatcher, messageDispatcher, tokenProvider, documentOperationService, mellatiaUserInfoService, hostWindowHwnd)
    {
    }

    protected override string FormName => FormTypes.ArticleMellatia;
    protected override string RouteParameter => RouteParameters.ArticleSearch;

    /// <summary>
    /// The JSON is spliced into script text as the argument of window.processMessageReceived, so it
    /// must be a valid JavaScript expression.
    /// </summary>
    public void SendMessage(string json)
    {
        // Run JavaScript
        ExecuteScript(@"window.processMessageReceived(" + json + @");");
    }
    
    public override async void InitializeWebView2Async()
        => await ExceptionCatcher.RunAsync(nameof(InitializeWebView2Async), InitializeWebView2Internal);

    /// <summary>
    /// Errors while detaching are swallowed so that base disposal always runs.
    /// </summary>
    protected override void DisposeTaskPaneResources()
    {
        try
        {
            if (baseWebView?.CoreWebView2 != null)
            {
                baseWebView.CoreWebView2.WebMessageReceived -= BaseWebView_CoreWebView2_WebMessageReceived;
            }
        }
        catch
        {
            // ignore disposal errors
        }

        base.DisposeTaskPaneResources();
    }

    /// <summary>
    /// Parse errors and failures while replying are swallowed, so a bad message never reaches the
    /// WebView event source.
    /// </summary>
    private void BaseWebView_CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            var settings = SharedJsonSerializerSettings.UpperCaseIndented;
            var receivedMessageJson = e.WebMessageAsJson;
            var baseType = JsonConvert.DeserializeObject<BaseMessageType>(receivedMessageJson, settings);

            if (baseType == null)
            {
                return;
            }

            if (baseType.Type == MessageTypes.MyOrganizationRequestMessage)
            {
                var orgId = _mellatiaUserInfoService.CurrentSelectedOrganization?.Id;

                // With no selected organization the request gets no reply.
                if (orgId == null)
                {
                    return;
                }

                SendOrganizationUpdate(orgId);
            }
        }
        catch (Exception)
        {
            // ignore for now.
        }
    }

    private async Task InitializeWebView2Internal()
    {
        // The base method is async void and cannot be awaited, so completion is detected by
        // polling the flag below.
        base.InitializeWebView2Async();

        while (!_initializedWebView)
        {
            // Yields for about a millisecond between checks; the loop has no timeout.
            await Task.Delay(1);
        }
        
        if (baseWebView != null)
        {
            baseWebView.CoreWebView2.WebMessageReceived += BaseWebView_CoreWebView2_WebMessageReceived;
        }
    }
}
