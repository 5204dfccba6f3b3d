/*
 * Carries a check's outcome: an issue list that starts empty, and an Error string that stays null
 * until assigned.
 */
using System.Collections.Generic;

namespace Elsa.Services.NumberingSequenceCheckService
{
    public sealed class NumberingSequenceCheckResult
    {
        public List<NumberingSequenceIssue> Issues { get; set; } = new List<NumberingSequenceIssue>();

        public string Error
        {
            get;
            set;
        }
    }
}
