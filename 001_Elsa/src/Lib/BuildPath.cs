using System;

namespace Elsa.Lib;

/// <summary>
/// Where the running build of the add-in is.
/// </summary>
public static class BuildPath
{
    /// <summary>
    /// The application base folder, which holds the add-in's files.
    /// </summary>
    public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;
}
