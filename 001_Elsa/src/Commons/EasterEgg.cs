namespace Elsa.Commons;

/// <summary>
/// Getters of hidden strings used by the Mellatia panes. The hidden text is not part of this
/// project: they decode nothing and each returns an empty string.
/// </summary>
public static class EasterEgg
{
    public static string BNagxeNraXB0RXhlY3V0ZSJ9() => string.Empty;

    public static string BnpkhdImJleGVjdXRpbmdTY3JpcHQifQ() => string.Empty;

    public static string IHlhKxYqDRdhPxYPURUBERQJARtdVw() => string.Empty;

    public static string KsellYnnubS() => string.Empty;

    public static string NBYkvNFthVOpctIsShf() => string.Empty;

    public static string URFjpkcjeRPGGXfDfFt() => string.Empty;

    public static string VnVkmuUrxgepmSeSBSD() => string.Empty;

    public static string VnVkmuUrxgepmSeSBhi() => string.Empty;

    public static string VnVkmuUrxgepmSeSBie() => string.Empty;

    public static string XrjiosPqndoL() => string.Empty;

    public static string YuYyMy0wOS0xMVQfBxELG19PXEY() => string.Empty;

    public static string ZopqmfYvqgbmOnBKxbro() => string.Empty;

    public static string ZuhotNQDzLWVSMHEQDE() => string.Empty;

    public static string tMPUgLTZnVIMOsGEGB() => string.Empty;
}
