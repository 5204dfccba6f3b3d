namespace Elsa.Forms.WelcomeForm;

/// <summary>
/// The welcome page's entries and the message that closes it. The page is not part of the add-in
/// and the code names these only by their short member names, so each value is that name.
/// </summary>
public static class src
{
    /// <summary>
    /// Entry of the welcome page in Mellatia mode.
    /// </summary>
    public const string ei = "ei";

    /// <summary>
    /// Entry of the welcome page otherwise.
    /// </summary>
    public const string ej = "ej";

    /// <summary>
    /// Type of the message with which the page asks to be closed.
    /// </summary>
    public const string en = "en";
}
