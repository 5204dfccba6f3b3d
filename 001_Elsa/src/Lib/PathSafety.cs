using System.IO;

namespace Elsa.Lib;

/// <summary>
/// Checks a file path a page asks to open before it reaches the shell.
/// </summary>
public static class PathSafety
{
    /// <summary>
    /// Accepts a non-blank, absolute path with a drive or root and no invalid characters; otherwise
    /// false, with the reason in error.
    /// </summary>
    public static bool TryValidateSourcePath(string? path, out string? error)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            error = "empty path";
            return false;
        }

        if (path!.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            error = "invalid characters";
            return false;
        }

        // A path rooted only by a leading backslash (\docs\a.docx) names no drive.
        if (!Path.IsPathRooted(path) || Path.GetPathRoot(path) == "\\")
        {
            error = "not an absolute path";
            return false;
        }

        error = null;
        return true;
    }
}
