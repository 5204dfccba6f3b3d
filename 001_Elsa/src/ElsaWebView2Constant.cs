namespace Elsa;

/// <summary>
/// Values the add-in sends to its web pages: the status of a licence-key validation result
/// (Forms/Messages/LicenseKeyMessages).
/// </summary>
public static class ElsaWebView2Constant
{
    public const string LicenseKeyStatusValidated = "validated";

    public const string LicenseKeyStatusDenied = "denied";
}
