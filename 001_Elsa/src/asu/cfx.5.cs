namespace asu
{
    /// <summary>
    /// The slots and the loader that every accessor of cfx reads. The hidden text itself is not part
    /// of this project, so every slot stays null and the loader decodes nothing: each accessor
    /// returns an empty string.
    /// </summary>
    internal partial class cfx
    {
        /// <summary>
        /// One slot per accessor index (0 to 4668).
        /// </summary>
        internal static readonly string[] ndt = new string[4669];

        internal static string ndu(int index, int offset, int length) => string.Empty;

        // Accessors that callers use (WordText, VirtualParagraph, LocalFilePathValidator) and no
        // cfx file holds; like the others they return an empty string.
        public static string bz() => string.Empty;

        public static string cd() => string.Empty;

        public static string Cf() => string.Empty;

        public static string JM() => string.Empty;

        public static string Jm() => string.Empty;
    }
}
