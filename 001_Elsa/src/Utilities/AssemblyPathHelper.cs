using System.IO;

namespace Elsa.Utilities;

/// <summary>
/// Where the add-in's files lie on disk.
/// </summary>
public static class AssemblyPathHelper
{
    /// <summary>
    /// The folder that holds Elsa.dll (and the static page folders beside it).
    /// </summary>
    public static string GetDllStorageDir() => Path.GetDirectoryName(typeof(AssemblyPathHelper).Assembly.Location)!;
}
