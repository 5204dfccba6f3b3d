namespace asu
{
    internal partial class cfx
    {
        // Accessors that callers use (NumberingReferenceAnchor,
        // NumberingLevelIndentPreservationHelper, Word/CustomXmlHelper) and no cfx
        // file holds; like the others they return an empty string.
        public static string cm() => string.Empty;

        public static string cN() => string.Empty;

        public static string cn() => string.Empty;

        public static string cO() => string.Empty;

        public static string co() => string.Empty;

        public static string cP() => string.Empty;

        public static string cp() => string.Empty;

        public static string gv() => string.Empty;

        public static string gW() => string.Empty;

        public static string gw() => string.Empty;

        public static string HK() => string.Empty;

        public static string Hk() => string.Empty;

        public static string HL() => string.Empty;

        public static string HM() => string.Empty;
    }
}
