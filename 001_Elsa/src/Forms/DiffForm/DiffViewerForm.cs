/*
 * Hosts a web-based diff viewer in a WebView inside Word and feeds it the current document.
 * EnsureWebViewInitialized starts a one-time setup: it navigates to the viewer page, registers a
 * start script built from the user id and form settings, and exposes an uploader object to the
 * page. ShowDiff sends the document's OOXML and name, but waits until the page reports
 * "Initialized" through MessageReceived. That message completes a shared task and pushes the
 * swap-left-right setting to the page. When the page saves a result, the bytes are written to a
 * temp .docx and opened in Word as a read-only copy.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.DocumentOperationService;
using Elsa.Settings.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Document = Microsoft.Office.Interop.Word.Document;
using Window = Microsoft.Office.Interop.Word.Window;

namespace Elsa.Forms.DiffForm;

public partial class DiffViewerForm : BaseWebViewForm.BaseWebViewForm
{
    private readonly IDocumentOperationService _documentOperationService;
    private readonly IMessageDispatcher _messageDispatcher;
    private readonly FormSettings _settings;
    private readonly UserId.UserId _userId;
    private readonly IContainer? components;
    private string? _documentName;
    private readonly ILogger? _logger = ElsaLogger.Instance.CreateLogger( nameof( DiffViewerForm ) );
    /// <summary>
    /// Completed by the first unhandled "Initialized" message from the page. ShowDiff awaits it, so
    /// a diff requested early waits for the page. TrySetResult lets later Initialized messages pass
    /// without throwing.
    /// </summary>
    private readonly TaskCompletionSource<bool> _componentInitialized = new(); // Track when component is initialized

    public DiffViewerForm( UserId.UserId userId, IDocumentOperationService documentOperationService, FormSettings settings, ExceptionCatcher exceptionCatcher, IMessageDispatcher messageDispatcher ) : base( exceptionCatcher )
    {
        _documentOperationService = documentOperationService;
        _userId = userId;
        _settings = settings;
        _messageDispatcher = messageDispatcher;
    }

    /// <summary>
    ///     Initializes WebView and ShowDiff operations in background to speed up initial diff display.
    /// </summary>
    public void EnsureWebViewInitialized()
    {
        // The flag is set before the work is scheduled, so repeated calls navigate once, and a
        // failed initialization is not retried.
        if ( _webViewInitializationStarted )
        {
            return;
        }

        _webViewInitializationStarted = true;
        RunOnWinFormsSc( InitializeWebViewOnSyncContext );
    }

    /// <summary>
    /// Static, so all instances of the form share it; only the CloseScreen branch uses it.
    /// </summary>
    private readonly static ExceptionCatcher _backgroundExceptionCatcher = new();

    private async void InitializeDiffViewerAsync()
    {
        _logger?.LogInformation( "Initializing diff viewer: InvokeRequired={InvokeRequired}, ThreadId={ThreadId}, SyncContext={SyncContext}, DebuggerAttached={DebuggerAttached}", InvokeRequired, Environment.CurrentManagedThreadId, SynchronizationContext.Current?.GetType().FullName ?? "(none)", Debugger.IsAttached );

        try
        {
            // Off the UI thread, the method re-enters itself on the UI thread through Invoke and
            // InitializeWebViewOnUiThread, then returns, so the WebView is only touched on its own
            // thread.
            if ( InvokeRequired )
            {
                Invoke( new Action( InitializeWebViewOnUiThread ) );
                return;
            }

            string page = FeatureConfiguration.MellatiaAuthentication ? "diff-viewer/auth/index.html" : "diff-viewer/index.html";
            string path = page;
            // With a debugger attached, the page path is combined under "..", "web", so the page
            // loads from a web folder beside the working directory instead of the deployed path.
            if ( Debugger.IsAttached )
            {
                path = Path.Combine( "..", "web", page );
            }

            // Registered before NavigateTo so the script is in place for the page loaded next.
            RegisterDocumentStartScript( BuildInitScript( _userId, _settings ) );
            await NavigateTo( NavigationType.Path, path, false );
            ForceDiffViewerReflow( "Diff viewer page loaded." );
            baseWebView.NavigationCompleted += OnNavigationCompleted;
            // Page-initiated saves arrive through this host object under a "DiffViewer" temp
            // subfolder, and OnSaved routes them to OnDiffSaved.
            UploaderHost uploaderHost = new( Path.Combine( Path.GetTempPath(), "DiffViewer" ) );
            uploaderHost.OnSaved += OnDiffSaved;
            baseWebView.CoreWebView2.AddHostObjectToScript( "uploader", uploaderHost );
        }

        catch ( Exception ex )
        {
            _logger?.LogError( ex, "Failed to initialize the diff viewer." );
        }
    }

    private bool _webViewInitializationStarted;

    private void InitializeWebViewOnSyncContext()
    {
        InitializeDiffViewerAsync();
    }

    protected override void Dispose( bool disposing )
    {
        if ( disposing && components != null )
        {
            components.Dispose();
        }

        base.Dispose( disposing );
    }

    private void InitializeWebViewOnUiThread()
    {
        InitializeDiffViewerAsync();
    }

    protected override void InitializeThis()
    {
        AutoScaleDimensions = new SizeF( 96F, 96F );
        AutoScaleMode = AutoScaleMode.None;
        Name = "DiffViewerForm";
        Text = "DiffViewerForm";
    }

    protected override void InitializeWebView()
    {
        baseWebView.AllowExternalDrop = true;
        baseWebView.CreationProperties = null;
        baseWebView.DefaultBackgroundColor = Color.White;
        baseWebView.Location = new Point( -1, -1 );
        baseWebView.Name = "diffViewerWebView";
        baseWebView.TabIndex = 0;
        baseWebView.Dock = DockStyle.Fill;
        baseWebView.ZoomFactor = 1D;
    }

    private void OnNavigationCompleted( object? sender, CoreWebView2NavigationCompletedEventArgs e )
    {
        ForceDiffViewerReflow( "WebView navigation completed." );
    }

    public async void ShowDiff()
    {
        try
        {
            string oOXML = _documentOperationService.GetOOXML();
            string filename = Path.GetFileNameWithoutExtension( _documentOperationService.GetFilename() );
            // OnDiffSaved reads this field to name the saved output, so it must be set before the
            // page can save.
            _documentName = filename; // Store for Saved event
            RequestRight<DocumentData<string, string>> newRequest = new( new DocumentData<string, string>( oOXML, filename ) );
            // Wraps the OOXML and file name as the right-hand side of a "SetData" request,
            // serialized with camelCase names for the page.
            LeftRightDataRequest<string, RequestRight<DocumentData<string, string>>> requestMessage = new( "SetData", newRequest );
            string jsonMessage = JsonConvert.SerializeObject( requestMessage, SharedJsonSerializerSettings.CamelCaseIndented );
            await _componentInitialized.Task; // Wait for component init to finish
            // A fixed 200 ms pause after initialization before the page receives data.
            await Task.Delay( 200 ); // heuristically wait for stabilization
            // The JSON is inserted directly as the argument of window.receiveMessage, so it is
            // read as a JavaScript object literal.
            ExecuteScript( $"""
                            window.receiveMessage({jsonMessage});
                            """ );
        }

        catch ( Exception ex )
        {
            _logger?.LogError( ex, "Failed to show the diff." );
        }
    }

    public override void MessageReceived( string jsonString )
    {
        // Incoming messages are read with upper-case settings, while outgoing ones are written in
        // camelCase.
        JsonSerializerSettings serializerSettings = SharedJsonSerializerSettings.UpperCaseIndented;
        BaseMessageType? baseMessage = JsonConvert.DeserializeObject<BaseMessageType>( jsonString, serializerSettings );
        if ( baseMessage != null )
        {
            // The dispatcher gets the first chance; the branches below run only for messages it
            // did not handle.
            bool handled = _messageDispatcher.Dispatch( baseMessage, jsonString, SendMessage, _documentOperationService );
            if ( !handled )
            {
                if ( baseMessage.Type == "Initialized" )
                {
                    ILogger? logger = _logger;
                    if ( logger is null )
                    {
                    }
                    else
                    {
                        logger.LogInformation( "Initialized received: ClientSize={ClientSize}, Bounds={Bounds}, View={Bounds}, Visible={Visible}", ClientSize, Bounds, baseWebView.Bounds, Visible );
                    }

                    ForceDiffViewerReflow( "Initialized, triggering layout refresh" );
                    _componentInitialized.TrySetResult( true );
                    // Sent only after Initialized, when the page is listening for messages.
                    ApplyDiffViewerSettings();
                    return;
                }

                if ( baseMessage.Type == "CloseScreen" )
                {
                    // Runs ShowDiff again on a background path through the shared static catcher.
                    _backgroundExceptionCatcher.RunInBackground( "Close screen", RunShowDiff, false );
                }
            }
        }
    }

    private void ApplyDiffViewerSettings()
    {
        try
        {
            string message = BuildDiffViewerSettingsMessage( SettingsService.Instance.DiffViewerSwapLeftRight );
            SendMessage( message );
        }

        catch ( Exception ex )
        {
            _logger?.LogWarning( ex, "Failed to apply diff viewer settings." );
        }
    }

    /// <summary>
    /// For example, true produces a camelCase message of type "DiffViewerSettings" whose payload
    /// carries the swap flag set to true.
    /// </summary>
    internal static string BuildDiffViewerSettingsMessage( bool swapLeftRight )
    {
        return JsonConvert.SerializeObject( new DiffViewerSettingsMessage( new DiffViewerSettingsPayload( swapLeftRight ), "DiffViewerSettings" ), SharedJsonSerializerSettings.CamelCase );
    }

    private void ForceDiffViewerReflow( string message )
    {
        try
        {
            // Returns early until CoreWebView2 exists. Otherwise it only logs form and view sizes
            // and zoom, and changes nothing.
            if ( baseWebView?.CoreWebView2 is null )
            {
                return;
            }

            ILogger? logger = _logger;
            if ( logger is null )
            {
            }
            else
            {
                logger.LogInformation( "WebView navigation completed: {Message}, ClientSize={ClientSize}, FormBounds={Bounds}, ViewSize={ViewSize}, ViewBounds={ViewBounds}, Zoom={Zoom}", message, ClientSize, Bounds, baseWebView.ClientSize, baseWebView.Bounds, baseWebView.ZoomFactor );
            }
        }

        catch ( Exception ex )
        {
            _logger?.LogWarning( ex, "ForceDiffViewerReflow failed: {Message}", message );
        }
    }

    private void OnDiffSaved( object? sender, SavedEventArgs args )
    {
        // Falls back to "Document" if ShowDiff never stored a name.
        string filename = "Processed " + ( _documentName ?? "Document" );
        // The timestamp uses dots instead of colons so the result is a valid file name. Two saves
        // in the same second get the same name.
        filename = string.Format( "{0} {1:dd.MM.yyyy HH.mm.ss}", filename, DateTime.Now );
        string tempFilename = filename + ".docx";
        string tempPath = Path.Combine( Path.GetTempPath(), tempFilename );
        // WriteAllBytes overwrites any existing file with that name in the temp folder.
        File.WriteAllBytes( tempPath, args.Data );
        // The document is opened hidden, read-only and kept out of the recent files list. It is
        // shown only after its window is registered below.
        Document? openedDocument = Globals.ThisAddIn.Application.Documents.Open( tempPath, ReadOnly: true, AddToRecentFiles: false, Visible: false );
        Window? activeWindow = openedDocument?.ActiveWindow;
        if ( activeWindow != null )
        {
            int hwnd = activeWindow.Hwnd;
            // The window handle is passed to the add-in services before the window becomes
            // visible. If GetAddinServices returns null, this step is skipped and the window is
            // still shown.
            Globals.ThisAddIn.GetAddinServices()?.MarkUiSuppressedHwnd( hwnd );
            activeWindow.Visible = true;
            openedDocument?.Activate();
        }
    }
    /// <summary>
    /// A parameterless wrapper so the async void ShowDiff can be passed as a background action.
    /// </summary>
    private void RunShowDiff()
    {
        ShowDiff();
    }
}
