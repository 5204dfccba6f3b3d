/*
 * Holds the application version string; it stays settable after construction.
 */
using Elsa.Commons;


namespace Elsa.AutoUpdate
{
    public class VersionManager
    {
        public VersionManager(string version)
        {
            Version = version;
        }

        public string Version { get; set; }
    }
}
