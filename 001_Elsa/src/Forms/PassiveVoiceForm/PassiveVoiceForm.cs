/*
 * Hosts a web view task pane that runs a passive voice check on the open document and shows the
 * results in a web front end. The constructor starts an async load that registers a start script,
 * built from the user id and form settings, and then navigates to the start page. Each JSON
 * message from the page goes to the shared message dispatcher first. Only a message the dispatcher
 * does not handle, and whose type is the passive voice body request, makes the form collect the
 * paragraph texts and send them to the lint service. The findings, or an error text, go back to
 * the page in one fixed reply shape.
 */
using System.IO;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.VirtualDocumentService;

using Newtonsoft.Json;
using Elsa.Models;
using Elsa.Services.LintService;
using Elsa.UserId;

namespace Elsa.Forms.PassiveVoiceForm;

public class PassiveVoiceForm : TaskPaneWebViewForm
{
  /// <summary>
  /// Shared by all instances of the form; the async handlers below run their bodies through it,
  /// each under a label naming its method.
  /// </summary>
  private static readonly ExceptionCatcher _exceptionCatcher = new ExceptionCatcher();

  private readonly VirtualDocumentService _virtualDocumentService;
  private readonly IDocumentOperationService _documentOperationService;
  private readonly INorsadexLintService _linter;
  private readonly IMessageDispatcher _messageDispatcher;
  private readonly FormSettings _settings;
  private readonly UserId.UserId _userId_;

  public PassiveVoiceForm(UserId.UserId userId,
    INorsadexLintService linter,
    VirtualDocumentService documentDataService,
    IDocumentOperationService documentOperationService,
    FormSettings settings,
    ExceptionCatcher exceptionCatcher,
    IMessageDispatcher messageDispatcher)
    : base(exceptionCatcher)
  {
    _userId_ = userId;
    _linter = linter;
    _virtualDocumentService = documentDataService;
    _documentOperationService = documentOperationService;
    _settings = settings;
    _messageDispatcher = messageDispatcher;

    // _FormLoad is async void, so the constructor returns before navigation finishes.
    _FormLoad();
  }

  protected override void InitializeThis()
  {
    AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    Name = "TaskPaneForm";
    Text = "TaskPaneForm";
  }

  protected override void InitializeWebView()
  {
    baseWebView.AllowExternalDrop = true;
    baseWebView.CreationProperties = null;
    baseWebView.DefaultBackgroundColor = System.Drawing.Color.White;
    baseWebView.Location = new System.Drawing.Point(-1, -1);
    baseWebView.Name = "webView";
    baseWebView.TabIndex = 0;
    baseWebView.Dock = System.Windows.Forms.DockStyle.Fill;
    baseWebView.ZoomFactor = 1D;
  }

  private async void _FormLoad()
  {
    await _exceptionCatcher.RunAsync("PassiveVoiceForm._FormLoad", async () =>
    {
      // The start script is registered before navigating, so it is in place ahead of the page
      // load.
      RegisterDocumentStartScript(BuildInitScript(_userId_, _settings));
      var startPath = Strings.StyleProofreadingStartPath;
      // With a debugger attached, the start path is resolved under the solution's web root, as
      // Combine(SolutionFullPath, WebRootRelativePath, startPath); otherwise the relative start
      // path is used as it is.
      var path = System.Diagnostics.Debugger.IsAttached
        ? Path.Combine(Strings.SolutionFullPath, Strings.WebRootRelativePath, startPath)
        : startPath;

      await NavigateTo(NavigationType.Path, path, false);
    });
  }

  public override void MessageReceived(string jsonString)
  {
    var settings = SharedJsonSerializerSettings.Indented;
    // Only the base envelope is read here, to get the message type; a JSON "null" gives null and
    // the message is ignored.
    var baseMessage = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, settings);

    if (baseMessage == null)
    {
      return;
    }

    // The raw JSON goes along so a handler can read the full payload, and SendMessage is the reply
    // channel.
    var dispatchResult = _messageDispatcher.DispatchWithResult(
      baseMessage,
      jsonString,
      SendMessage,
      _documentOperationService);

    if (dispatchResult.Succeeded)
    {
      return;
    }

    // Unhandled messages of any other type are dropped without a reply.
    if (baseMessage.Type == Strings.JsGetDocumentBodyForPassiveVoiceMessageType)
    {
      _OnDocumentBodyRequested();
    }
  }

  /// <summary>
  /// Handles the document body request from the frontend.
  /// Checks the document paragraphs for passive voice and sends the results back to the web form.
  /// </summary>
  private async void _OnDocumentBodyRequested()
  {
    await _exceptionCatcher.RunAsync("PassiveVoiceForm._OnDocumentBodyRequested", async () =>
    {
      var paragraphs = _virtualDocumentService.VirtualParagraphs;
      // A null paragraph list means no document is loaded; the reply then carries an empty lints
      // array and an error text.
      if (paragraphs == null)
      {
        _SendPassiveVoiceBody(null, "Документ не загружен.");
        return;
      }

      // One string per virtual paragraph, in list order, with revisions applied.
      var paragraphTexts = paragraphs.Select(p => p.RevisionAppliedText).ToList();
      // Because of ConfigureAwait(false), the code that sends the reply may resume on a
      // thread-pool thread instead of the UI thread.
      var result = await _linter.CheckPassiveVoice(paragraphTexts).ConfigureAwait(false);
      // A null result is reported as the service being unavailable; any non-null result, even an
      // empty one, is sent with a null error.
      _SendPassiveVoiceBody(result, result == null ? "Сервис check-passive-voice недоступен." : null);
    });
  }

  /// <summary>
  /// Serializes and sends passive voice lint results back to the web frontend.
  /// </summary>
  private void _SendPassiveVoiceBody(List<PassiveVoiceLint>? lints, string? error)
  {
    // Anonymous objects fix the JSON keys as word, message and span{block, start, end}; null lints
    // become an empty array, so the page always receives an array.
    var simplifiedLints = (lints ?? new List<PassiveVoiceLint>()).Select(l => new
    {
      word = l.Word,
      message = l.Message,
      span = new { block = l.Span.Block, start = l.Span.Start, end = l.Span.End }
    });

    // The envelope is {type, payload:{error, lints}}; by Json.NET defaults a missing error is
    // written as null rather than left out.
    var message = JsonConvert.SerializeObject(new { type = Strings.HostPassiveVoiceBodyMessageType, payload = new { error, lints = simplifiedLints } });
    SendMessage(message);
  }
}
