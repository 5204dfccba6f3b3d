namespace Elsa.Plugins.Hlink;

/// <summary>
/// A statute reference found by the Hlink parse: where it is in its paragraph (Offset and Length
/// in Unicode scalar values) and the statute and position it names.
/// </summary>
public sealed class Link
{
    public Link(
        LinkType linkType,
        ulong offset,
        ulong length,
        string jttCd,
        string houCd,
        string houSbtName,
        string houName,
        string poskeyFrom,
        string poskeyTo,
        bool deleteFlg,
        FutekikakuType futekikaku,
        bool hyoKeisyo,
        ulong index,
        ulong? keisyoLinkIndex,
        string inyouSysKbn,
        ErrorInfo? errorInfo)
    {
        LinkType = linkType;
        Offset = offset;
        Length = length;
        JttCd = jttCd;
        HouCd = houCd;
        HouSbtName = houSbtName;
        HouName = houName;
        PoskeyFrom = poskeyFrom;
        PoskeyTo = poskeyTo;
        DeleteFlg = deleteFlg;
        Futekikaku = futekikaku;
        HyoKeisyo = hyoKeisyo;
        Index = index;
        KeisyoLinkIndex = keisyoLinkIndex;
        InyouSysKbn = inyouSysKbn;
        ErrorInfo = errorInfo;
    }

    public LinkType LinkType { get; }

    public ulong Offset { get; }

    public ulong Length { get; }

    public string JttCd { get; }

    public string HouCd { get; }

    public string HouSbtName { get; }

    public string HouName { get; }

    public string PoskeyFrom { get; }

    public string PoskeyTo { get; }

    public bool DeleteFlg { get; }

    public FutekikakuType Futekikaku { get; }

    public bool HyoKeisyo { get; }

    public ulong Index { get; }

    /// <summary>
    /// Null when the link names no other link.
    /// </summary>
    public ulong? KeisyoLinkIndex { get; }

    public string InyouSysKbn { get; }

    /// <summary>
    /// Null when the link carries no error.
    /// </summary>
    public ErrorInfo? ErrorInfo { get; }
}

public enum LinkType
{
    Stkd,
    Karu,
    Gizi,
    GiziInyou,
    Ryri,
    Keisyo,
    Stmem,
    Unknown
}

public enum FutekikakuType
{
    Yes,
    Likely,
    No
}

/// <summary>
/// An error the server reports on a link.
/// </summary>
public sealed class ErrorInfo
{
    public ErrorInfo(string errorCd, string errorMessage)
    {
        ErrorCd = errorCd;
        ErrorMessage = errorMessage;
    }

    public string ErrorCd { get; }

    public string ErrorMessage { get; }
}
