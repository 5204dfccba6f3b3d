using System;
using System.Collections.Generic;
using System.IO;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.DocumentOperationService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elsa.Tests.DocumentOperations;

using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// Page messages handed to the shared dispatcher as a pane hands them (read first as a
/// BaseMessageType), carried out on a document open in the Word stand-in.
/// </summary>
public sealed class MessageDispatcherTests : IDisposable
{
    private readonly Word.Document _document;
    private readonly DocumentOperationService _service;
    private readonly MessageDispatcher _dispatcher = new(null, null);
    private readonly List<string> _sent = new();

    public MessageDispatcherTests()
    {
        string path = Path.Combine(TemporaryHome.Root, Guid.NewGuid().ToString("N") + ".txt");
        // Word reads the \n line ends as paragraph marks, so the document text uses \r.
        File.WriteAllText(path, "First paragraph\nSecond paragraph\n");
        _document = new Word.Application().Documents.Open(path);
        _service = new DocumentOperationService(_document);
    }

    public void Dispose() => _document.Close();

    private MessageDispatchResult Dispatch(string json)
    {
        // Parsed first as BaseMessageType, as a pane does. The raw JSON is then passed on for the
        // handler's own payload parsing.
        var message = JsonConvert.DeserializeObject<BaseMessageType>(json, SharedJsonSerializerSettings.UpperCaseIndented)!;
        return _dispatcher.DispatchWithResult(message, json, _sent.Add, _service);
    }

    [Fact]
    public void RequestDocumentText_AnswersWithTheDocumentsText()
    {
        var result = Dispatch("""{"type":"request_document_text","payload":{"messageId":7}}""");

        Assert.True(result.Succeeded);
        var reply = JObject.Parse(Assert.Single(_sent));
        Assert.Equal("request_document_text", (string?)reply["type"]);
        // The reply echoes the request's messageId so the page can match it to its request.
        Assert.Equal(7, (int?)reply["payload"]!["messageId"]);
        Assert.Equal("First paragraph\rSecond paragraph\r", (string?)reply["payload"]!["text"]);
    }

    /// <summary>
    /// "First " is 6 characters and "paragraph" is 9, so 6–10 and 10–15 together cover 6–15. The
    /// replacement runs only while those ranges still hold the "from" text.
    /// </summary>
    [Fact]
    public void ReplaceText_ReplacesTheTextStillThere_AndRefusesAStaleTarget()
    {
        // "paragraph" of the first paragraph, given in two pieces as around a deleted revision.
        var result = Dispatch("""{"type":"replace_text","payload":{"range":{"ranges":[{"start":6,"end":10},{"start":10,"end":15}]},"from":"paragraph","to":"line","messageId":3,"operationId":11}}""");

        Assert.Equal(ReplaceDispatchOutcome.Success, result.ReplaceOutcome);
        Assert.Equal(11, result.OperationId);
        Assert.Equal("First line\rSecond paragraph\r", _document.Content.Text);
        Assert.Equal("Success", (string?)JObject.Parse(Assert.Single(_sent))["payload"]!["result"]);

        // Offsets 0–5 hold "First", not "Third". The target is stale, so the document must stay
        // unchanged.
        var stale = Dispatch("""{"type":"replace_text","payload":{"range":{"ranges":[{"start":0,"end":5}]},"from":"Third","to":"Fourth"}}""");

        Assert.Equal(ReplaceDispatchOutcome.StaleTargetMismatch, stale.ReplaceOutcome);
        Assert.Equal("First line\rSecond paragraph\r", _document.Content.Text);
    }

    [Fact]
    public void SelectRange_SelectsTheSpanWithinTheParagraph()
    {
        // paragraphIndex is 0-based (1 is "Second paragraph"), and start and end are offsets
        // within that paragraph. "Second " is 7 characters, so 7–16 is "paragraph".
        var result = Dispatch("""{"type":"select_range","payload":{"paragraphRange":{"paragraphIndex":1,"start":7,"end":16}}}""");

        Assert.True(result.Succeeded);
        Word.Selection selection = _document.ActiveWindow.Selection;
        Assert.Equal("paragraph", _document.Range(selection.Start, selection.End).Text);
    }

    [Fact]
    public void UnknownOrMalformedMessage_IsLeftToTheForm()
    {
        // A type the dispatcher does not handle is not succeeded, which leaves the message for the
        // form to handle.
        Assert.False(Dispatch("""{"type":"iframe_ready"}""").Succeeded);

        // A replace_text without a range fails: nothing is sent and the text is untouched.
        var malformed = Dispatch("""{"type":"replace_text","payload":{"from":"First"}}""");

        Assert.False(malformed.Succeeded);
        Assert.Equal(ReplaceDispatchOutcome.Failed, malformed.ReplaceOutcome);
        Assert.Empty(_sent);
        Assert.Equal("First paragraph\rSecond paragraph\r", _document.Content.Text);
    }
}
