namespace Elsa.Authentication.Storage;

/// <summary>
/// The licence key information, in the named file.
/// </summary>
public sealed class ElsaLicenseKeyDpapiFileStorage : DpapiFileStorage
{
    private ElsaLicenseKeyDpapiFileStorage(string fileName) : base(fileName, null)
    {
    }

    public static ElsaLicenseKeyDpapiFileStorage CreateForCurrentUser(string fileName)
    {
        return new ElsaLicenseKeyDpapiFileStorage(fileName);
    }
}
