namespace Elsa.Forms.Alert;

/// <summary>
/// Hidden strings of the alert (its colours and the name its action handler runs under). The
/// hidden text is not part of this project: nothing is decoded, and every member returns an empty
/// string.
/// </summary>
internal static class ToWord
{
    public static string M => string.Empty;

    public static string N => string.Empty;

    public static string NM => string.Empty;

    public static string NN => string.Empty;

    public static string Nn => string.Empty;

    public static string NO => string.Empty;

    public static string No => string.Empty;

    public static string aCB => string.Empty;
}
