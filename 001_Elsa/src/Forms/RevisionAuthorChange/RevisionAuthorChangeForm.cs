/*
 * Hosts a web view task pane for renaming revision authors in a Word document, and connects the
 * page's JSON messages to RevisionAuthorChangeService. Construction starts navigation to a
 * front-end bundle and sends the author list once the page has loaded. Incoming messages are
 * routed by their type field to close the pane, resend the authors or apply a change. A change
 * request is parsed with a typed pass and then a JObject fallback, then validated. If the
 * selection is in the comments story it is moved to the main text, and the request goes to
 * ReplaceAuthors. The outcome goes back as a status message, a toast and a refreshed author list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Forms.Toast;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.RevisionAuthorService;
using Elsa.Services.ToastService;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Document = Microsoft.Office.Interop.Word.Document;
using UnifiedRevisionConflict = Elsa.Services.RevisionAuthorService.RevisionAuthorChangeService.UnifiedRevisionConflict;

namespace Elsa.Forms.RevisionAuthorChange;

/// <summary>
/// Form for changing revision author names in Word documents
/// </summary>
public sealed class RevisionAuthorChangeForm : TaskPaneWebViewForm
{
    /// <summary>
    /// Compared against COMException.ErrorCode in IsDocumentNotTrackChangesException; a match sends
    /// the user the not-revision text instead of the generic failure prefix.
    /// </summary>
    private const int DocumentNotTrackChangesErrorCode = -2146823683;

    /// <summary>
    /// The constructor rejects null here, so the other members use the document without checking it
    /// again.
    /// </summary>
    private readonly Document _document;
    private readonly IContainer? components;
    /// <summary>
    /// Each form owns its own service instance, and both GetAuthors and ReplaceAuthors go through
    /// it.
    /// </summary>
    private readonly RevisionAuthorChangeService _revisionAuthorChangeService = new();

    /// <summary>
    /// Static, so every instance of this form shares one catcher for startup navigation, separate
    /// from the catcher passed to the base constructor.
    /// </summary>
    private static readonly ExceptionCatcher _catcher = new();

    /// <summary>
    /// May be null, which is why every log call uses the null-conditional operator.
    /// </summary>
    private ILogger? Logger => ElsaLogger.Instance.CreateLogger("RevisionAuthorChangeForm");

    public RevisionAuthorChangeForm(Document document, ExceptionCatcher exceptionCatcher)
        : base(exceptionCatcher)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
        // InitializeAndNavigate is async void, so the constructor returns before the page has
        // loaded; failures inside it are handled by _catcher, not thrown here.
        InitializeAndNavigate();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    protected override void InitializeThis()
    {
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Name = nameof(RevisionAuthorChangeForm);
        Text = FormsConstants.CHANGE_REVISION_AUTHOR_TASK_PANE_TEXT;
    }

    protected override void InitializeWebView()
    {
        baseWebView.AllowExternalDrop = true;
        baseWebView.CreationProperties = null;
        baseWebView.DefaultBackgroundColor = Color.White;
        baseWebView.Location = new Point(-1, -1);
        baseWebView.Name = "webView";
        baseWebView.TabIndex = 0;
        baseWebView.Dock = DockStyle.Fill;
        baseWebView.ZoomFactor = 1D;
    }

    private async void InitializeAndNavigate()
    {
        await _catcher.RunAsync(FormsConstants.exceptionCatcherName, async () =>
        {
            // The remote bundle entry is used when MellatiaAuthentication is on, and the local
            // entry otherwise.
            var relative = FeatureConfiguration.MellatiaAuthentication
                ? FormsConstants.REVISION_AUTHOR_CHANGE_BUNDLE_ENTRY_REMOTE
                : FormsConstants.REVISION_AUTHOR_CHANGE_BUNDLE_ENTRY;
            var path = relative;
            // With a debugger attached, the relative entry is resolved against the front-end
            // folder beside the assembly; otherwise it is passed to NavigateTo unchanged.
            if (Debugger.IsAttached)
            {
                path = Path.Combine(Elsa.Common.Constants.assemblyLocation, FormsConstants.frontEndFolderName, relative);
            }

            // ConfigureAwait(true) resumes on the captured UI context, and the authors are sent
            // only after navigation finishes, so the page exists to receive them.
            await NavigateTo(NavigationType.Path, path, false).ConfigureAwait(true);
            SendAuthorsToWebView();
        });
    }

    /// <summary>
    /// Only Type is read here. The raw string goes on to ApplyChanges, which parses the payload
    /// again with its own types, and unknown types are ignored.
    /// </summary>
    public override void MessageReceived(string jsonString)
    {
        var settings = SharedJsonSerializerSettings.UpperCaseIndented;
        var baseMessage = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, settings);
        // A literal null or empty input deserializes to null and is dropped without a reply.
        if (baseMessage is null)
        {
            return;
        }

        var type = baseMessage.Type;

        if (type == FormsConstants.taskPaneMessageTypeClosePanel)
        {
            // Closed through the manager, which drops the pane (and with it this form) from the window.
            global::Elsa.ThisAddIn.Instance?.GetAddinServices()?.WebViewManagerService.CloseAuthorChangerTaskPane(_document.ActiveWindow);
            return;
        }

        // Both the get and the refresh message send the full list, because minutesAgo stays null
        // on these paths.
        if (type == FormsConstants.getRevisionAuthorsMessageType)
        {
            SendAuthorsToWebView();
            return;
        }

        if (type == FormsConstants.refreshRevisionAuthorsMessageType)
        {
            SendAuthorsToWebView();
            return;
        }

        if (type == FormsConstants.changeRevisionAuthorMessageType)
        {
            ApplyChanges(jsonString);
        }
    }

    /// <summary>
    /// A failed read still sends a reply, so the page never waits without an answer; the exception
    /// is only logged.
    /// </summary>
    private void SendAuthorsToWebView(int? minutesAgo = null)
    {
        try
        {
            var authors = _revisionAuthorChangeService.GetAuthors(_document, minutesAgo);
            SendAuthorsList(authors);
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, "GetAuthors failed, minutesAgo: {Minutes}", minutesAgo);
            SendAuthorsList(null);
        }
    }

    private void SendAuthorsList(IReadOnlyList<string>? authors)
    {
        // A failure sends an empty payload with no authors key, while success always sends an
        // array. For example, ["A","B"] serializes as {"type":…,"payload":{"authors":["A","B"]}}
        // with camel-case keys.
        object messageContent = authors is null
            ? new
            {
                type = FormsConstants.revisionAuthorsMessageType,
                payload = new { }
            }
            : new
            {
                type = FormsConstants.revisionAuthorsMessageType,
                payload = new { authors = authors.ToArray() }
            };

        var settings = SharedJsonSerializerSettings.CamelCaseIndented;
        var json = JsonConvert.SerializeObject(messageContent, settings);
        SendMessage(json);
    }

    /// <summary>
    /// Used by the first, strict pass in ParseTargetAuthors; the JsonProperty names bind the
    /// lowercase keys the page sends.
    /// </summary>
    private sealed class ChangeRevisionAuthorEnvelope : IBaseMessageType
    {
        [JsonProperty("payload")]
        public ChangeRevisionAuthorPayload? Payload { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
    }

    /// <summary>
    /// Every member is nullable; ApplyChanges turns null authors into an empty array and a null new
    /// author into an empty string before validating.
    /// </summary>
    private sealed class ChangeRevisionAuthorPayload
    {
        [JsonProperty("targetAuthors")]
        public string[]? TargetAuthors { get; set; }

        [JsonProperty("newAuthor")]
        public string? NewAuthor { get; set; }

        [JsonProperty("initials")]
        public string? Initials { get; set; }

        [JsonProperty("minutesAgo")]
        public int? MinutesAgo { get; set; }
    }

    /// <summary>
    /// Same shape as ChangeRevisionAuthorEnvelope, used by the typed pass of
    /// ParseApplyConflictDecisions.
    /// </summary>
    private sealed class ApplyConflictDecisionsEnvelope : IBaseMessageType
    {
        [JsonProperty("payload")]
        public ApplyConflictDecisionsPayload? Payload { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
    }

    private sealed class ApplyConflictDecisionsPayload
    {
        [JsonProperty("minutesAgo")]
        public int? MinutesAgo { get; set; }
        [JsonProperty("conflictIds")]
        public string[]? AcceptConflictIds { get; set; }
    }

    /// <summary>
    /// Sends both successes and failures as a status message. The toast uses toastMessage, and when
    /// that is null it uses generic text, so a failure such as parse-failed shows its specific
    /// message only in the pane.
    /// </summary>
    private void SendChangeError(bool success, string message, string? toastMessage = null, IReadOnlyList<UnifiedRevisionConflict>? conflicts = null)
    {
        // Null conflicts become an empty array, so conflictCount is 0 and conflicts serializes as
        // [].
        var conflictArray = conflicts?.ToArray() ?? Array.Empty<UnifiedRevisionConflict>();
        var messageContent = new
        {
            type = FormsConstants.changeRevisionAuthorStatusMessageType,
            payload = new
            {
                success,
                message,
                hasConflict = false,
                conflictCount = conflictArray.Length,
                conflicts = conflictArray.Select(conflict => new { id = conflict.Id, content = conflict.Content }).ToArray()
            }
        };

        var settings = SharedJsonSerializerSettings.CamelCaseIndented;
        var json = JsonConvert.SerializeObject(messageContent, settings);
        SendMessage(json);

        if (!success)
        {
            Logger?.LogWarning("Change revision author failed: {Message}", message);
        }

        ShowResultToast(success, toastMessage);
    }

    /// <summary>
    /// Unlike SendChangeError, the same message text goes to both the web view and the toast.
    /// </summary>
    private void SendConflictsResult(bool success, string message)
    {
        var messageContent = new
        {
            type = FormsConstants.conflictsAppliedMessageType,
            payload = new
            {
                success,
                message
            }
        };

        var settings = SharedJsonSerializerSettings.CamelCaseIndented;
        var json = JsonConvert.SerializeObject(messageContent, settings);
        SendMessage(json);

        if (!success)
        {
            Logger?.LogWarning("Apply conflict decisions failed: {Message}", message);
        }

        ShowResultToast(success, message);
    }

    #region Message Handling

    /// <summary>
    /// Checks run in order: parse, target list, new author, then the document change. The first
    /// check that fails sends its own error and stops.
    /// </summary>
    private void ApplyChanges(string jsonString)
    {
        try
        {
            var parsed = ParseTargetAuthors(jsonString);

            if (parsed is null)
            {
                // Only the length of the raw JSON is logged, not its content.
                Logger?.LogWarning("JSON parse failed, raw: {Length}", jsonString.Length);
                SendChangeError(false, FormsConstants.changeRevisionAuthorParseFailed);
                return;
            }

            var targetAuthors = parsed.TargetAuthors ?? Array.Empty<string>();
            var newAuthor = parsed.NewAuthor ?? string.Empty;
            var initials = parsed.Initials;
            var minutesAgo = parsed.MinutesAgo;

            if (targetAuthors.Length == 0)
            {
                Logger?.LogWarning("Empty target authors, newAuthorLen: {L}, mins: {M}", newAuthor.Length, minutesAgo);
                SendChangeError(false, FormsConstants.changeRevisionAuthorNoTarget);
                return;
            }

            // A whitespace-only name is rejected, while null initials pass through to
            // ReplaceAuthors unchanged.
            if (string.IsNullOrWhiteSpace(newAuthor))
            {
                Logger?.LogWarning("Empty new author, targetCount: {C}, mins: {M}", targetAuthors.Length, minutesAgo);
                SendChangeError(false, FormsConstants.changeRevisionAuthorNoNewAuthor);
                return;
            }

            // Runs before ReplaceAuthors so the selection is no longer in the comments story when
            // the replacement starts.
            ActivateCommentsPaneIfNeeded();

            // A returned count of 0 is treated as a failure below, and any positive count is a
            // success.
            var count = _revisionAuthorChangeService.ReplaceAuthors(
                _document,
                targetAuthors,
                newAuthor,
                initials,
                minutesAgo);

            if (count == 0)
            {
                Logger?.LogWarning("No changes, targets: {T}, newLen: {N}, hasInit: {I}, mins: {M}",
                    targetAuthors.Length, newAuthor.Length, !string.IsNullOrEmpty(initials), minutesAgo);
                // The toast text is the specific no-change message here, not the generic failure
                // text.
                SendChangeError(false, FormsConstants.changeRevisionAuthorNoChange, FormsConstants.changeRevisionAuthorNoChange);
                return;
            }

            var conflicts = GetUnifiedConflictsAfterChange(minutesAgo);

            // The count fills the success format; for example, 3 changes inserts 3 into
            // changeRevisionAuthorSuccess. No toast message is given, so the generic success toast
            // appears.
            SendChangeError(true, string.Format(FormsConstants.changeRevisionAuthorSuccess, count), conflicts: conflicts);
            // Resends the authors with the same minutesAgo window so the list reflects the renamed
            // revisions.
            SendAuthorsToWebView(minutesAgo);
        }
        catch (COMException ex) when (IsDocumentNotTrackChangesException(ex))
        {
            // Both the pane and the toast get the not-revision text here, not the raw COM message.
            Logger?.LogWarning(ex, FormsConstants.changeRevisionAuthorNotRevisionException);
            SendChangeError(false, FormsConstants.changeRevisionAuthorNotRevision, FormsConstants.changeRevisionAuthorNotRevision);
        }
        catch (Exception ex)
        {
            // Any other exception reaches the pane as the failure prefix plus ex.Message, and the
            // toast falls back to the generic failure text.
            Logger?.LogWarning(ex, FormsConstants.changeRevisionAuthorExceptionOccurred);
            SendChangeError(false, FormsConstants.changeRevisionAuthorFailedPrefix + ex.Message);
        }
    }

    /// <summary>
    /// Matches on the error code first. Otherwise the message must contain both the id text
    /// (ordinal) and the keyword (ignoring case), so a message with only the id returns false.
    /// </summary>
    private static bool IsDocumentNotTrackChangesException(COMException ex)
    {
        if (ex.ErrorCode == DocumentNotTrackChangesErrorCode)
        {
            return true;
        }

        var msg = ex.Message ?? string.Empty;
        var hasId = msg.IndexOf(FormsConstants.documentNotTrackChanges.ToString(), StringComparison.Ordinal) >= 0;
        var hasWord = msg.IndexOf(FormsConstants.trackingNotEnabledErrorKeyword, StringComparison.OrdinalIgnoreCase) >= 0;
        return hasId && hasWord;
    }

    /// <summary>
    /// Does nothing unless the selection is in the comments story. A failed move is logged at debug
    /// level and leaves the selection where it was.
    /// </summary>
    private void ActivateCommentsPaneIfNeeded()
    {
        if (!IsSelectionInCommentsPane())
        {
            return;
        }

        if (TryActivateMainDocumentRange())
        {
            Logger?.LogInformation(FormsConstants.changeRevisionAuthorSelectionNormalized);
        }
    }

    /// <summary>
    /// A null window, selection or range, or any COMException while reading them, counts as not
    /// being in the comments pane.
    /// </summary>
    private bool IsSelectionInCommentsPane()
    {
        try
        {
            var selection = _document.ActiveWindow?.Selection;
            var range = selection?.Range;
            return range is not null && range.StoryType == WdStoryType.wdCommentsStory;
        }
        catch (COMException ex)
        {
            Logger?.LogDebug(ex, FormsConstants.changeRevisionAuthorReadSelectionFailed);
            return false;
        }
    }

    /// <summary>
    /// Selects the empty range 0–0 of the main document, which puts the cursor at the start. Start
    /// and end are objects passed by ref because the interop Range signature needs them.
    /// </summary>
    private bool TryActivateMainDocumentRange()
    {
        try
        {
            object start = 0;
            object end = 0;
            _document.Range(ref start, ref end).Select();
            return true;
        }
        catch (COMException ex)
        {
            Logger?.LogDebug(ex, FormsConstants.changeRevisionAuthorActivateMainFailed);
            return false;
        }
    }

    private IReadOnlyList<UnifiedRevisionConflict> GetUnifiedConflictsAfterChange(int? minutesAgo)
    {
        return Array.Empty<UnifiedRevisionConflict>();
    }

    /// <summary>
    /// 解析 JSON，每段优先 Newtonsoft 严格反序列化，失败再走 JObject 动态解析。
    /// </summary>
    private ChangeRevisionAuthorPayload? ParseTargetAuthors(string jsonString)
    {
        // Uses default settings, not the shared upper-case ones. A null Payload falls through to
        // the JObject pass just like an exception does.
        try
        {
            var typed = JsonConvert.DeserializeObject<ChangeRevisionAuthorEnvelope>(jsonString);
            if (typed?.Payload != null)
            {
                return typed.Payload;
            }
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, FormsConstants.changeRevisionAuthorTypedParseFailed);
        }

        try
        {
            var root = JObject.Parse(jsonString);
            // Camel-case keys are tried first, then Pascal-case ones, in this and the other
            // lookups.
            var payload = root["payload"] ?? root["Payload"];
            // A missing payload, or one that is not an object, returns null, and ApplyChanges then
            // reports a parse failure.
            if (payload?.Type != JTokenType.Object)
            {
                Logger?.LogWarning(FormsConstants.changeRevisionAuthorMissingPayload);
                return null;
            }

            var p = (JObject)payload;
            var targetToken = p["targetAuthors"] ?? p["TargetAuthors"];
            var targetAuthors = Array.Empty<string>();
            if (targetToken?.Type == JTokenType.Array)
            {
                // Blank and null entries are dropped, so ["A"," ",null] becomes ["A"]. A non-array
                // leaves the list empty, which ApplyChanges rejects as no target.
                targetAuthors = targetToken.Values<string>().Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a!).ToArray();
            }

            var newAuthor = p["newAuthor"]?.Value<string>() ?? p["NewAuthor"]?.Value<string>();
            var initials = p["initials"]?.Value<string>() ?? p["Initials"]?.Value<string>();
            // A value that cannot convert to int, such as "abc", throws here and falls to the
            // catch, so the whole parse returns null.
            var minutes = p["minutesAgo"]?.Value<int?>() ?? p["MinutesAgo"]?.Value<int?>();

            return new ChangeRevisionAuthorPayload
            {
                TargetAuthors = targetAuthors,
                NewAuthor = newAuthor,
                Initials = initials,
                MinutesAgo = minutes
            };
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, FormsConstants.changeRevisionAuthorJObjectParseFailed);
            return null;
        }
    }

    /// <summary>
    /// Uses the same two passes as ParseTargetAuthors, except that a missing or non-object payload
    /// gives an empty payload instead of null.
    /// </summary>
    private ApplyConflictDecisionsPayload? ParseApplyConflictDecisions(string jsonString)
    {
        try
        {
            var typed = JsonConvert.DeserializeObject<ApplyConflictDecisionsEnvelope>(jsonString);
            if (typed?.Payload != null)
            {
                return typed.Payload;
            }
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, FormsConstants.changeRevisionAuthorConflictTypedFailed);
        }

        try
        {
            var root = JObject.Parse(jsonString);
            var payload = root["payload"] ?? root["Payload"];
            if (payload?.Type != JTokenType.Object)
            {
                return new ApplyConflictDecisionsPayload();
            }

            var p = (JObject)payload;
            int? minutes = p["minutesAgo"]?.Value<int?>() ?? p["MinutesAgo"]?.Value<int?>();

            var acceptToken = p["acceptConflictIds"] ?? p["AcceptConflictIds"];
            var acceptIds = Array.Empty<string>();
            if (acceptToken?.Type == JTokenType.Array)
            {
                // Blank and null ids are dropped, as with target authors; a non-array leaves an
                // empty array rather than null.
                acceptIds = acceptToken.Values<string>().Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => id!).ToArray();
            }

            return new ApplyConflictDecisionsPayload
            {
                MinutesAgo = minutes,
                AcceptConflictIds = acceptIds
            };
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, FormsConstants.changeRevisionAuthorConflictJObjectFailed);
            return null;
        }
    }

    #endregion

    #region Toast

    /// <summary>
    /// Shows the toast on the add-in's active window and skips it when there is none. Exceptions
    /// are swallowed, so a toast problem never breaks the message reply already sent.
    /// </summary>
    private void ShowResultToast(bool success, string? message = null)
    {
        try
        {
            var window = global::Elsa.ThisAddIn.GetInstance().GetAppAdaptor()?.TryGetActiveWindow();
            if (window is null)
            {
                return;
            }

            // An explicit message takes precedence over the generic text. Failures use the Error
            // kind.
            var text = message ?? (success ? FormsConstants.changeRevisionAuthorToastSuccess : FormsConstants.changeRevisionAuthorToastFailed);
            var kind = success ? ToastKind.Success : ToastKind.Error;
            ToastService.GetInstance().Show(window, text, kind);
        }
        catch (Exception)
        {
        }
    }

    #endregion
}
