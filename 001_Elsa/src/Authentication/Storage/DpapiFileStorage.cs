using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Elsa.Authentication.Storage;

/// <summary>
/// One text value in one file under %LOCALAPPDATA%\Elsa, encrypted with DPAPI for the current
/// user. Loading a file that this user cannot decrypt throws, and the callers then clear it.
/// </summary>
public abstract class DpapiFileStorage : ITokenStorage
{
    private readonly byte[]? _entropy;

    protected DpapiFileStorage(string fileName, byte[]? entropy)
    {
        FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Strings.AppDataFolderName, fileName);
        _entropy = entropy;
    }

    public string FilePath { get; }

    public void StoreToken(string token)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllBytes(FilePath, ProtectedData.Protect(Encoding.UTF8.GetBytes(token), _entropy, DataProtectionScope.CurrentUser));
    }

    public string? LoadToken()
    {
        if (!File.Exists(FilePath))
            return null;
        return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(FilePath), _entropy, DataProtectionScope.CurrentUser));
    }

    public void ClearToken()
    {
        if (File.Exists(FilePath))
            File.Delete(FilePath);
    }
}
