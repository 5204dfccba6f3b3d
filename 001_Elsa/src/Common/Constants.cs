using System.IO;

namespace Elsa.Common;

/// <summary>
/// Values of the running add-in.
/// </summary>
public static class Constants
{
    /// <summary>
    /// The folder that holds Elsa.dll.
    /// </summary>
    public static readonly string assemblyLocation = Path.GetDirectoryName(typeof(Constants).Assembly.Location)!;
}
