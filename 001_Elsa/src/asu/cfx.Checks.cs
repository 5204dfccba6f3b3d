namespace asu
{
    internal partial class cfx
    {
        // Accessors for the saved-context namespaces Word/CustomXmlHelper names
        // (LAWGUESAVEDCONTEXT_LIST and its column-label variant); like the others they return
        // an empty string.
        public static string cQ() => string.Empty;

        public static string cq() => string.Empty;
    }
}
