using System;
using System.IO;

namespace Elsa.AutoUpdate
{
    public static class PathUtil
    {
        /// <summary>
        /// Creates and returns a new, empty folder under the temporary folder.
        /// </summary>
        public static string CreateUniqueTempDirectory()
        {
            var path = Path.Combine(Path.GetTempPath(), "Elsa_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
