/*
 * Immutable holder pairing the path of an update zip with an optional new version string, both
 * fixed at construction.
 */
using Elsa.Lib;

namespace Elsa.AutoUpdate.Client
{
    public class UpdateInfo
    {
        public UpdateInfo(string zipPath, string? newVersion)
        {
            NewVersion = newVersion;
            ZipPath = zipPath;
        }

        public string? NewVersion { get; }
        public string ZipPath { get; }
    }
}
