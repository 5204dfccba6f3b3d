using System;
using Elsa.Authentication.Cognito;
using Elsa.Forms.Toast;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.ToastService;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Elsa.Forms.Messages;

/// <summary>
/// The dispatcher the panes and forms share: it takes the page messages common to them (insert
/// HTML, replace text, batch replace, select a range or block, request the document's text, its
/// file path or the sign-in token, show a toast) and carries them out on the pane's document
/// through <see cref="IDocumentOperationService"/>. A form hands it every message first and
/// handles the message itself only when the dispatcher did not take it.
/// </summary>
public class MessageDispatcher : IMessageDispatcher
{
    // Message types the pages send, named after their DTOs. Requests are answered under the same
    // type, with the request's messageId in the payload.
    public const string InsertHtml = "insert_html";
    public const string SelectRange = "select_range";
    public const string SelectRangeByRange = "select_range_by_range";
    public const string SelectBlock = "select_block";
    public const string ReplaceText = "replace_text";
    public const string BatchReplaceText = "batch_replace_text";
    public const string RequestDocumentText = "request_document_text";
    public const string RequestFilePath = "request_file_path";
    public const string RequestToken = "request_token";
    public const string ShowNativeToast = "show_native_toast";

    private static readonly MessageDispatchResult NotHandled = new(false, ReplaceDispatchOutcome.None);

    private static readonly MessageDispatchResult Handled = new(true, ReplaceDispatchOutcome.None);

    private readonly ITokenProvider? _tokenProvider;

    private readonly IToastService? _toastService;

    private ILogger? _logger;

    private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(MessageDispatcher));

    /// <summary>
    /// Without a token provider token requests are left to the form; without a toast service,
    /// toast messages are.
    /// </summary>
    public MessageDispatcher(ITokenProvider? tokenProvider, IToastService? toastService)
    {
        _tokenProvider = tokenProvider;
        _toastService = toastService;
    }

    /// <summary>
    /// True when the dispatcher took the message (see <see cref="DispatchWithResult"/>).
    /// </summary>
    public bool Dispatch(BaseMessageType obj, string jsonString, Action<string> sendMessage, IDocumentOperationService documentOperationService)
    {
        return DispatchWithResult(obj, jsonString, sendMessage, documentOperationService).Succeeded;
    }

    /// <summary>
    /// Succeeded is true when the message was one of the dispatcher's and was carried out; a
    /// replace whose target has changed or could not be replaced still counts as carried out, its
    /// ReplaceOutcome telling why. A type the dispatcher does not know, a payload it cannot read, or
    /// an error from Word gives Succeeded false (ReplaceOutcome Failed for replace messages).
    /// </summary>
    public MessageDispatchResult DispatchWithResult(BaseMessageType obj, string jsonString, Action<string> sendMessage, IDocumentOperationService documentOperationService)
    {
        string? type = obj?.Type;
        if (type == null || documentOperationService == null)
        {
            return NotHandled;
        }

        try
        {
            switch (type)
            {
                case InsertHtml:
                    return HandleInsertHtml(jsonString, documentOperationService);
                case SelectRange:
                    return HandleSelectRange(jsonString, documentOperationService);
                case SelectRangeByRange:
                    return HandleSelectRangeByRange(jsonString, documentOperationService);
                case SelectBlock:
                    return HandleSelectBlock(jsonString, documentOperationService);
                case ReplaceText:
                    return HandleReplaceText(jsonString, sendMessage, documentOperationService);
                case BatchReplaceText:
                    return HandleBatchReplaceText(jsonString, sendMessage, documentOperationService);
                case RequestDocumentText:
                    return HandleRequestDocumentText(jsonString, sendMessage, documentOperationService);
                case RequestFilePath:
                    return HandleRequestFilePath(jsonString, sendMessage, documentOperationService);
                case RequestToken:
                    return HandleRequestToken(jsonString, sendMessage);
                case ShowNativeToast:
                    return HandleShowNativeToast(jsonString, documentOperationService);
                default:
                    return NotHandled;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Message {Type} could not be carried out", type);
            bool isReplace = type == ReplaceText || type == BatchReplaceText;
            return new MessageDispatchResult(false, isReplace ? ReplaceDispatchOutcome.Failed : ReplaceDispatchOutcome.None);
        }
    }

    private MessageDispatchResult HandleInsertHtml(string jsonString, IDocumentOperationService documentOperationService)
    {
        var message = Read<InsertHtmlMessage>(jsonString);
        if (message?.Payload?.Html == null)
        {
            return NotHandled;
        }

        // The HTML goes where the user is: into the paragraph that holds the selection.
        var document = documentOperationService.GetDocument();
        int selectionStart = document.ActiveWindow.Selection.Start;
        int paragraphStart = document.Range(selectionStart, selectionStart).Paragraphs[1].Range.Start;
        int paragraphIndex = paragraphStart == 0 ? 0 : document.Range(0, paragraphStart).Paragraphs.Count;
        documentOperationService.InsertHtml(message.Payload.Html, paragraphIndex);
        return Handled;
    }

    private MessageDispatchResult HandleSelectRange(string jsonString, IDocumentOperationService documentOperationService)
    {
        var range = Read<SelectRangeMessage>(jsonString)?.Payload?.ParagraphRange;
        if (range == null)
        {
            return NotHandled;
        }

        documentOperationService.SelectRangeInParagraph(range.ParagraphIndex, range.Start, range.End);
        return Handled;
    }

    private MessageDispatchResult HandleSelectRangeByRange(string jsonString, IDocumentOperationService documentOperationService)
    {
        var range = Read<SelectRangeByRangeMessage>(jsonString)?.Payload?.Range;
        if (range == null)
        {
            return NotHandled;
        }

        documentOperationService.SelectRangeByRangeInParagraph(range.Value.Start, range.Value.End);
        return Handled;
    }

    private MessageDispatchResult HandleSelectBlock(string jsonString, IDocumentOperationService documentOperationService)
    {
        var payload = Read<SelectBlockMessage>(jsonString)?.Payload;
        if (payload == null)
        {
            return NotHandled;
        }

        documentOperationService.SelectBlockInParagraph(payload.Block);
        return Handled;
    }

    /// <summary>
    /// Answers with the outcome when the page gave a messageId.
    /// </summary>
    private MessageDispatchResult HandleReplaceText(string jsonString, Action<string> sendMessage, IDocumentOperationService documentOperationService)
    {
        var payload = Read<ReplaceTextMessage>(jsonString)?.Payload;
        if (payload?.Range == null)
        {
            return new MessageDispatchResult(false, ReplaceDispatchOutcome.Failed, payload?.OperationId, false, payload?.Source);
        }

        var outcome = ToOutcome(documentOperationService.ReplaceTextWithResult(payload.Range, payload.To ?? string.Empty, payload.From ?? string.Empty));
        if (payload.MessageId.HasValue)
        {
            Send(sendMessage, ReplaceText, new { messageId = payload.MessageId.Value, operationId = payload.OperationId, result = outcome.ToString() });
        }

        return new MessageDispatchResult(true, outcome, payload.OperationId, false, payload.Source);
    }

    private MessageDispatchResult HandleBatchReplaceText(string jsonString, Action<string> sendMessage, IDocumentOperationService documentOperationService)
    {
        var payload = Read<BatchReplaceTextMessage>(jsonString)?.Payload;
        if (payload?.Items == null)
        {
            return new MessageDispatchResult(false, ReplaceDispatchOutcome.Failed, payload?.OperationId, false, payload?.Source);
        }

        var outcome = ToOutcome(documentOperationService.BatchReplaceTextWithResult(payload.Items));
        Send(sendMessage, BatchReplaceText, new { messageId = payload.MessageId, operationId = payload.OperationId, result = outcome.ToString() });
        return new MessageDispatchResult(true, outcome, payload.OperationId, false, payload.Source);
    }

    private MessageDispatchResult HandleRequestDocumentText(string jsonString, Action<string> sendMessage, IDocumentOperationService documentOperationService)
    {
        var payload = Read<RequestDocumentTextMessage>(jsonString)?.Payload;
        if (payload == null)
        {
            return NotHandled;
        }

        Send(sendMessage, RequestDocumentText, new { messageId = payload.MessageId, text = documentOperationService.GetDocumentText() });
        return Handled;
    }

    private MessageDispatchResult HandleRequestFilePath(string jsonString, Action<string> sendMessage, IDocumentOperationService documentOperationService)
    {
        var payload = Read<RequestFilePathMessage>(jsonString)?.Payload;
        if (payload == null)
        {
            return NotHandled;
        }

        Send(sendMessage, RequestFilePath, new { messageId = payload.MessageId, filePath = documentOperationService.GetDocumentFilePath() });
        return Handled;
    }

    /// <summary>
    /// With no one signed in there is no token, and the request gets no answer.
    /// </summary>
    private MessageDispatchResult HandleRequestToken(string jsonString, Action<string> sendMessage)
    {
        var payload = Read<RequestTokenMessage>(jsonString)?.Payload;
        if (payload == null || _tokenProvider == null)
        {
            return NotHandled;
        }

        var tokenInfo = _tokenProvider.GetAuthTokenInfo();
        if (tokenInfo != null)
        {
            Send(sendMessage, RequestToken, new
            {
                messageId = payload.MessageId,
                accessToken = tokenInfo.AccessToken,
                idToken = tokenInfo.IdToken,
                refreshToken = tokenInfo.RefreshToken
            });
        }

        return Handled;
    }

    /// <summary>
    /// Kind names a <see cref="ToastKind"/> ("success", "error"); the toast shows on the window of
    /// the pane's document.
    /// </summary>
    private MessageDispatchResult HandleShowNativeToast(string jsonString, IDocumentOperationService documentOperationService)
    {
        var payload = Read<ShowNativeToastMessage>(jsonString)?.Payload;
        if (payload == null || _toastService == null || !Enum.TryParse(payload.Kind, true, out ToastKind kind))
        {
            return NotHandled;
        }

        _toastService.Show(documentOperationService.GetDocument().ActiveWindow, payload.Message, kind);
        return Handled;
    }

    /// <summary>
    /// Pages write upper- or lower-case property names; both are read.
    /// </summary>
    private static T? Read<T>(string jsonString)
        where T : class
    {
        return JsonConvert.DeserializeObject<T>(jsonString, SharedJsonSerializerSettings.UpperCase);
    }

    private static void Send(Action<string> sendMessage, string type, object payload)
    {
        sendMessage?.Invoke(JsonConvert.SerializeObject(new { type, payload }, SharedJsonSerializerSettings.CamelCase));
    }

    private static ReplaceDispatchOutcome ToOutcome(TextReplaceExecutionResult result)
    {
        return result switch
        {
            TextReplaceExecutionResult.Success => ReplaceDispatchOutcome.Success,
            TextReplaceExecutionResult.StaleTargetMismatch => ReplaceDispatchOutcome.StaleTargetMismatch,
            _ => ReplaceDispatchOutcome.Failed,
        };
    }
}
