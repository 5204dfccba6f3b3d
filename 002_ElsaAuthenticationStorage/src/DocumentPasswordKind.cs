namespace Elsa.Authentication.Storage
{
    /// <summary>
    /// Which of a Word document's two passwords a record holds.
    /// </summary>
    public enum DocumentPasswordKind
    {
        /// <summary>The password asked for before the document opens.</summary>
        OpenPassword,

        /// <summary>The password that lifts Word's editing protection.</summary>
        WordProtection
    }
}
