using System.IO;

namespace Elsa.Lib;

/// <summary>
/// Where the React front end of the add-in's dialogs is built in the source tree; with a debugger
/// attached the license key form loads its page from there.
/// </summary>
public static class PathLib
{
    /// <summary>
    /// The solution's web folder.
    /// </summary>
    public static readonly string OfficeReactFolder = Path.Combine(Strings.SolutionFullPath, Strings.WebRootRelativePath);

    /// <summary>
    /// The office front end's build output, within <see cref="OfficeReactFolder"/>.
    /// </summary>
    public const string WebOfficeRelativePath = "office";
}
