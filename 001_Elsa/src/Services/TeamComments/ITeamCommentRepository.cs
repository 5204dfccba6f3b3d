/*
 * Loads and saves the whole team comment document payload synchronously.
 */
namespace Elsa.Services.TeamComments;

public interface ITeamCommentRepository
    {
        TeamCommentDocumentPayload Load();
        void Save(TeamCommentDocumentPayload payload);
    }
