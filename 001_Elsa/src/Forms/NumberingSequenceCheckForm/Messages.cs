/*
 * Message shapes passed between the WebView page and C# for the numbering check form. Each message
 * carries a Type string and a Payload that wraps either one numbering issue or a list of them.
 */
using System.Collections.Generic;
using Elsa.Services.NumberingSequenceCheckService;

namespace Elsa.Forms.NumberingSequenceCheckForm
{
    /// <summary>
    /// Сообщения WebView <-> C# для формы проверки нумерации.
    /// </summary>
    public sealed class NumberingSequenceIssuePayload
    {
        /// <summary>
        /// Starts as a new instance, so a payload whose issue is never assigned still holds a
        /// non-null issue.
        /// </summary>
        public NumberingSequenceIssue Issue { get; set; } = new();
    }

    public sealed class NumberingSequenceIssuesPayload
    {
        public List<NumberingSequenceIssue> Issues { get; set; } = new();
    }

    public sealed class NumberingSequenceFixMessage
    {
        public string Type { get; set; } = string.Empty;
        public NumberingSequenceIssuePayload Payload { get; set; } = new();
    }

    public sealed class NumberingSequenceFixManyMessage
    {
        public string Type { get; set; } = string.Empty;
        public NumberingSequenceIssuesPayload Payload { get; set; } = new();
    }

    public sealed class NumberingSequenceSelectMessage
    {
        public string Type { get; set; } = string.Empty;
        public NumberingSequenceIssuePayload Payload { get; set; } = new();
    }
}
