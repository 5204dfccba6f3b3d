using Elsa.AutoUpdate.Client;

namespace Elsa.AutoUpdate
{
    /// <summary>
    /// An update that was found and downloaded, waiting to be installed at the next restart. It is
    /// the client's <see cref="UpdateInfo"/> itself, held under the name the install side uses.
    /// </summary>
    public class PendingUpdate : UpdateInfo
    {
        public PendingUpdate(string zipPath, string? newVersion) : base(zipPath, newVersion)
        {
        }
    }
}
