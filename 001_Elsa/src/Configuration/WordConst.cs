namespace Elsa.Configuration;

/// <summary>
/// Names fixed by Word itself.
/// </summary>
public static class WordConst
{
    /// <summary>
    /// Word's executable, found in <c>Application.Path</c>.
    /// </summary>
    public const string WordExeFileName = "WINWORD.EXE";
}
