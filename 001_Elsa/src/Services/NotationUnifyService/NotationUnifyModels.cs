/*
 * Plain data holders for registering text-replacement rules and for checking texts against them.
 * Registration sends rules and receives a server session ID plus the registered rule IDs; a check
 * sends texts with the expected session ID and gets back a status, a session ID and matches.
 * Constructors only copy their arguments, with no validation.
 */
using System.Collections.Generic;

namespace Elsa.Services.NotationUnifyService
{
    /// <summary>
    /// Edge から POST された単一の表記置換ルール
    /// </summary>
    public class NotationUnifyRegisterRulePayload
    {
        /// <summary>
        /// Stores the values as given; From and To are the text to find and its replacement.
        /// </summary>
        public NotationUnifyRegisterRulePayload(string id, string from, string to, string message)
        {
            Id = id;
            From = from;
            To = to;
            Message = message;
        }

        public string Id { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// 表記ユニファイ用ルールの登録引数（<see cref="NotationUnifyRegisterRulePayload"/> の一覧）
    /// </summary>
    public class NotationUnifyRegisterArgs
    {
        /// <summary>
        /// Keeps the caller's list reference as passed.
        /// </summary>
        public NotationUnifyRegisterArgs(IReadOnlyList<NotationUnifyRegisterRulePayload> rules)
        {
            Rules = rules;
        }

        public IReadOnlyList<NotationUnifyRegisterRulePayload> Rules { get; set; }
    }

    /// <summary>
    /// 表記ユニファイ用ルールの登録結果
    /// </summary>
    public class NotationUnifyRegisterResult
    {
        /// <summary>
        /// The session ID returned here is what a later check passes as ExpectedServerSessionId.
        /// </summary>
        public NotationUnifyRegisterResult(string serverSessionId, IReadOnlyList<string> registeredRuleIds)
        {
            ServerSessionId = serverSessionId;
            RegisteredRuleIds = registeredRuleIds;
        }

        public string ServerSessionId { get; set; }

        public IReadOnlyList<string> RegisteredRuleIds { get; set; }
    }

    /// <summary>
    /// 表記ユニファイのチェック要求
    /// </summary>
    public class NotationUnifyCheckArgs
    {
        /// <summary>
        /// A null expected session ID is allowed by the type.
        /// </summary>
        public NotationUnifyCheckArgs(string[] texts, string? expectedServerSessionId)
        {
            Texts = texts;
            ExpectedServerSessionId = expectedServerSessionId;
        }

        /// <summary>チェック対象の本文</summary>
        public string[] Texts { get; set; }

        /// <summary>直前のルール登録で返されたセッション ID</summary>
        public string? ExpectedServerSessionId { get; set; }
    }

    /// <summary>
    /// One hit found by a check: the rule that matched, its Block and Start/End positions, and the
    /// rule's From, To and Message.
    /// </summary>
    public class NotationUnifyMatch
    {
        public NotationUnifyMatch(string ruleId, int block, int start, int end, string from, string to, string message)
        {
            RuleId = ruleId;
            Block = block;
            Start = start;
            End = end;
            From = from;
            To = to;
            Message = message;
        }

        public string RuleId { get; set; }

        public int Block { get; set; }

        public int Start { get; set; }

        public int End { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// 表記ユニファイのチェック結果
    /// </summary>
    public class NotationUnifyCheckResponse
    {
        /// <summary>
        /// ServerSessionId may be null while Matches is typed as non-null.
        /// </summary>
        public NotationUnifyCheckResponse(NotationUnifyCheckStatus status, string? serverSessionId, IReadOnlyList<NotationUnifyMatch> matches)
        {
            Status = status;
            ServerSessionId = serverSessionId;
            Matches = matches;
        }

        public NotationUnifyCheckStatus Status { get; set; }

        public string? ServerSessionId { get; set; }

        public IReadOnlyList<NotationUnifyMatch> Matches { get; set; }
    }
}
