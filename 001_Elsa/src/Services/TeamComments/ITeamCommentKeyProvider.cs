/*
 * Supplies team audience keys asynchronously: either the active key for an audience or a specific
 * key by its ID, and either result may be null.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace Elsa.Services.TeamComments;

public interface ITeamCommentKeyProvider
    {
        Task<TeamAudienceKey?> GetActiveKeyAsync(string audienceId, System.Threading.CancellationToken token);
        Task<TeamAudienceKey?> FindKeyAsync(string audienceId, string keyId, System.Threading.CancellationToken token);
    }
