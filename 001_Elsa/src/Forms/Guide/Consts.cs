namespace Elsa.Forms.Guide;

/// <summary>
/// Log texts of the guide windows.
/// </summary>
internal static class Consts
{
    public const string GUIDE_WINDOW_INITIALIZATION_FAILED_1 = "Guide window could not be shown";
}
