namespace asu
{
    internal partial class cfx
    {
        // Accessors that SaveMenuContent.cs (the save menu's row labels) uses and no cfx file holds;
        // like the others they return an empty string.
        public static string nx() => string.Empty;

        public static string nY() => string.Empty;

        public static string ny() => string.Empty;
    }
}
