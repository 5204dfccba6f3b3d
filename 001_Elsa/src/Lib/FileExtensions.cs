namespace Elsa.Lib;

/// <summary>
/// File name extensions, with their dot.
/// </summary>
public static class FileExtensions
{
    public const string WordDocument = ".docx";
}
