namespace asu
{
    internal partial class cfx
    {
        // Accessors that callers use (Forms/OverlayForm) and no cfx file holds; like the others
        // they return an empty string.
        public static string NU() => string.Empty;
    }
}
