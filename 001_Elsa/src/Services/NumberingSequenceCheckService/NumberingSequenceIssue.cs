/*
 * A plain mutable record for one issue, made of eleven string properties, six integer properties
 * and two boolean properties. Each property reads and writes its own private field directly. No
 * property checks or changes its value, so anything a caller assigns, including null or negative
 * numbers, is stored and returned unchanged. No property depends on another, so the object can be
 * filled in any order.
 */
namespace Elsa.Services.NumberingSequenceCheckService
{
    public sealed class NumberingSequenceIssue
    {
        /// <summary>
        /// All string fields start as string.Empty, so an instance that is never filled in reports
        /// empty text rather than null. A setter can still store null.
        /// </summary>
        private string id = string.Empty;

        private string level = string.Empty;

        private string scopeId = string.Empty;

        private string scopeTitle = string.Empty;

        private string articleLabel = string.Empty;

        private string contextLabel = string.Empty;

        private string contextPrefixLabel = string.Empty;

        private string contextTargetLabel = string.Empty;

        private string actualText = string.Empty;

        private string suggestedText = string.Empty;

        private string replacementText = string.Empty;

        /// <summary>
        /// The integer fields keep their default of zero. Nothing here links Start to End or
        /// ParagraphStart to ParagraphEnd, so any order or range between them must be kept by the
        /// code that fills the object.
        /// </summary>
        private int actual;

        private int expected;

        private int start;

        private int end;

        private int paragraphStart;

        private int paragraphEnd;

        /// <summary>
        /// Both flags are false until assigned.
        /// </summary>
        private bool canAutoFix;

        private bool isAutomaticNumbering;

        public string Id
        {
            get => id;
            set => id = value;
        }

        public string Level
        {
            get => level;
            set => level = value;
        }

        public string ScopeId
        {
            get => scopeId;
            set => scopeId = value;
        }

        public string ScopeTitle
        {
            get => scopeTitle;
            set => scopeTitle = value;
        }

        public string ArticleLabel
        {
            get => articleLabel;
            set => articleLabel = value;
        }

        public string ContextLabel
        {
            get => contextLabel;
            set => contextLabel = value;
        }

        public string ContextPrefixLabel
        {
            get => contextPrefixLabel;
            set => contextPrefixLabel = value;
        }

        public string ContextTargetLabel
        {
            get => contextTargetLabel;
            set => contextTargetLabel = value;
        }

        public string ActualText
        {
            get => actualText;
            set => actualText = value;
        }

        public string SuggestedText
        {
            get => suggestedText;
            set => suggestedText = value;
        }

        public string ReplacementText
        {
            get => replacementText;
            set => replacementText = value;
        }

        public int Actual
        {
            get => actual;
            set => actual = value;
        }

        public int Expected
        {
            get => expected;
            set => expected = value;
        }

        public int Start
        {
            get => start;
            set => start = value;
        }

        public int End
        {
            get => end;
            set => end = value;
        }

        public int ParagraphStart
        {
            get => paragraphStart;
            set => paragraphStart = value;
        }

        public int ParagraphEnd
        {
            get => paragraphEnd;
            set => paragraphEnd = value;
        }

        /// <summary>
        /// The value is stored as given, and setting it has no effect on any other property of this
        /// object.
        /// </summary>
        public bool CanAutoFix
        {
            get => canAutoFix;
            set => canAutoFix = value;
        }

        public bool IsAutomaticNumbering
        {
            get => isAutomaticNumbering;
            set => isAutomaticNumbering = value;
        }

    }
}
