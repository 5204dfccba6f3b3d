namespace Elsa.Forms.Alert;

/// <summary>
/// Keys of the icons in AlertIcons.xaml; each value is the member's name.
/// </summary>
internal static class Symbols
{
    public const string InformationCircle20Regular = "InformationCircle20Regular";

    public const string Warning20Regular = "Warning20Regular";

    public const string Dismiss16Regular = "Dismiss16Regular";

    public const string Link20Regular = "Link20Regular";
}
