/*
 * Reads and writes the whole comment payload in one Custom XML part of the Word document, found by
 * a fixed namespace string. Load never returns null, so callers can change Envelopes and pass the
 * same payload back to Save.
 */
using System.Collections.Generic;
using Elsa.Word;

namespace Elsa.Services.TeamComments
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// コメントを文書の Custom XML part に保存する。
    /// 1 つの part に全コメントを載せる。
    /// </summary>
    public class TeamCommentDocumentRepository : ITeamCommentRepository
    {
        public const string Namespace = "https://docs.example/elsa/team-comments/1.0";

        private readonly Word.Document _document;

        public TeamCommentDocumentRepository(Word.Document document)
        {
            _document = document;
        }

        public TeamCommentDocumentPayload Load()
        {
            if (CustomXmlHelper.TryReadContextFromCustomXml<TeamCommentDocumentPayload>(_document, Namespace, out var payload, null)
                && payload != null)
            {
                // A stored payload without an envelopes list is given an empty one.
                if (payload.Envelopes == null)
                {
                    payload.Envelopes = new List<TeamCommentEnvelope>();
                }
                return payload;
            }
            // A missing, unreadable or null part yields an empty payload at the current version.
            return new TeamCommentDocumentPayload();
        }

        public void Save(TeamCommentDocumentPayload payload)
        {
            CustomXmlHelper.AddContextToCustomXml(_document, payload, Namespace, CustomXmlHelper.TagTeamComments);
        }
    }
}
