using System.Text;

namespace Elsa.Authentication.Storage;

/// <summary>
/// The sign-in tokens, in auth_token.bin. The storage key is DPAPI's additional entropy, so a
/// file written under the other sign-in mode's key reads as unreadable and is cleared.
/// </summary>
public sealed class MellatiaTokenDpapiFileStorage : DpapiFileStorage
{
    private MellatiaTokenDpapiFileStorage(byte[] entropy) : base("auth_token.bin", entropy)
    {
    }

    public static MellatiaTokenDpapiFileStorage CreateForCurrentUser(string encryptionKey)
    {
        return new MellatiaTokenDpapiFileStorage(Encoding.UTF8.GetBytes(encryptionKey));
    }
}
