namespace asu
{
    /// <summary>
    /// Lookup of the hidden strings the code passes in encoded form. The hidden text is not part of
    /// this project: it decodes nothing and returns an empty string.
    /// </summary>
    internal static class I
    {
        internal static string a(string encoded) => string.Empty;
    }
}
