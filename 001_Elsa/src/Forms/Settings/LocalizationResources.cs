namespace Elsa.Forms.Settings;

/// <summary>
/// Texts of the vertical menu's organisation and licence entries.
/// </summary>
public static class LocalizationResources
{
    public static class GlobalStrings
    {
        public const string VerticalMenu_OrganizationSwitcher_Title = "Organization";

        public const string VerticalMenu_OrganizationSwitcher_HelpText = "Choose the organization to work in.";

        public const string VerticalMenu_LegalTeam_Title = "Legal team";

        public const string VerticalMenu_LegalTeam_HelpText = "Choose the legal team to work in.";

        public const string VerticalMenu_License_Title = "License";

        /// <summary>
        /// Followed by the expiry date, e.g. "Jan 31, 2026".
        /// </summary>
        public const string VerticalMenu_License_ExpirationPrefix = "Expires: ";
    }

    public static class GlobalResources
    {
        public const string Msg_LoadingPleaseWait = "Loading, please wait...";

        /// <summary>
        /// Shown in place of a date that is not known.
        /// </summary>
        public const string Na = "N/A";
    }
}
