namespace Elsa.Forms.SimilaritySearchForm
{
    /// <summary>
    /// Values SimilaritySearchForm reads as Constants.*; declared in the form's namespace, where
    /// the name is found before the Elsa.Forms.Constants namespace.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The add-in's folder name, the first part of the page's second location.
        /// </summary>
        public const string AppNamePascal = "Elsa";

        /// <summary>
        /// The second part of the page's second location.
        /// </summary>
        public const string OutlookAppName = "Outlook";

        /// <summary>
        /// Box's id of the root folder.
        /// </summary>
        public const string BoxRootFolderId = "0";
    }
}
