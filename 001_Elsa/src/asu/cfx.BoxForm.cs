namespace asu
{
    internal partial class cfx
    {
        // Accessors that BoxForm.Upload.cs (upload and folder creation) uses and no cfx file holds;
        // like the others they return an empty string.
        public static string aSn() => string.Empty;
        /// <summary>
        /// aSO and aSo, like other pairs here, differ only in case, and C# treats them as separate
        /// members. Because cfx is partial, a name here that another cfx file also declares stops
        /// the build.
        /// </summary>
        public static string aSO() => string.Empty;
        public static string aQZ() => string.Empty;
        public static string aSo() => string.Empty;
        public static string aQX() => string.Empty;
        public static string aSP() => string.Empty;
        public static string aSp() => string.Empty;
        public static string arb() => string.Empty;
        public static string aSQ() => string.Empty;
        public static string RK() => string.Empty;
        public static string aSq() => string.Empty;
        public static string aSR() => string.Empty;
        public static string aSr() => string.Empty;
        public static string arE() => string.Empty;
        public static string aSS() => string.Empty;
        public static string aSs() => string.Empty;
        public static string aST() => string.Empty;
        public static string aSt() => string.Empty;
        public static string Dp() => string.Empty;
        public static string aSU() => string.Empty;
        public static string aSu() => string.Empty;
        public static string aSV() => string.Empty;
        public static string aSv() => string.Empty;
        public static string aSW() => string.Empty;
        public static string aSw() => string.Empty;
        public static string aSX() => string.Empty;
        public static string aSx() => string.Empty;
        public static string aSy() => string.Empty;
        public static string aSY() => string.Empty;
        public static string aSZ() => string.Empty;
        public static string aSz() => string.Empty;
        public static string asA() => string.Empty;
        public static string asa() => string.Empty;
        public static string asB() => string.Empty;
        public static string asb() => string.Empty;
        public static string cU() => string.Empty;
        public static string asC() => string.Empty;
        public static string IA() => string.Empty;
        public static string asc() => string.Empty;
        public static string asD() => string.Empty;
        public static string asd() => string.Empty;
        public static string asE() => string.Empty;
        public static string ase() => string.Empty;
    }
}
