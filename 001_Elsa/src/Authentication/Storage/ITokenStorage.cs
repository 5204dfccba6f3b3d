/*
 * Stores one token string, loads it back as possibly null, and clears it.
 */
namespace Elsa.Authentication.Storage;

public interface ITokenStorage {
    void StoreToken(string token);
    string? LoadToken();
    void ClearToken();
}
