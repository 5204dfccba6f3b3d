namespace Elsa.Forms.DiffForm
{
    /// <summary>
    /// Texts of the diff viewer task pane.
    /// </summary>
    public static class DiffViewerResources
    {
        /// <summary>
        /// Name of the floating task pane that hosts the diff viewer.
        /// </summary>
        public const string TaskPaneTitle = "Diff viewer";
    }
}
