using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Elsa.Authentication.Storage
{
    /// <summary>
    /// Reads a document's identity (content hash and file system id) and maps OneDrive URLs to their
    /// local synced copies.
    /// </summary>
    public sealed class FileIdentityProvider
    {
        private const string SyncEngineProvidersKey = @"Software\SyncEngines\Providers\OneDrive";

        /// <summary>
        /// Builds the query for a path or OneDrive URL. A file that cannot be found or read gives a
        /// query with neither part.
        /// </summary>
        public DocumentPasswordQuery CreateQuery(string filePath)
        {
            string? localPath = filePath.IndexOf("://", StringComparison.Ordinal) >= 0
                ? TryResolveOneDriveLocalPath(filePath)
                : filePath;
            if (localPath is null || !File.Exists(localPath))
            {
                return new DocumentPasswordQuery(null, null);
            }

            try
            {
                // Word may hold the document open, so every kind of sharing is allowed.
                using FileStream stream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using SHA256 sha256 = SHA256.Create();
                string hash = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
                return new DocumentPasswordQuery(hash, TryGetFileId(stream, localPath));
            }
            catch (IOException)
            {
                return new DocumentPasswordQuery(null, null);
            }
            catch (UnauthorizedAccessException)
            {
                return new DocumentPasswordQuery(null, null);
            }
        }

        /// <summary>
        /// Maps a URL under a OneDrive sync root (as registered under HKCU\Software\SyncEngines) to the
        /// path of its local copy. Returns null when no sync root holds the URL.
        /// </summary>
        public string? TryResolveOneDriveLocalPath(string url)
        {
            try
            {
                using RegistryKey? providers = Registry.CurrentUser.OpenSubKey(SyncEngineProvidersKey);
                if (providers is null)
                {
                    return null;
                }

                foreach (string name in providers.GetSubKeyNames())
                {
                    using RegistryKey? provider = providers.OpenSubKey(name);
                    string? urlNamespace = provider?.GetValue("UrlNamespace") as string;
                    string? mountPoint = provider?.GetValue("MountPoint") as string;
                    if (string.IsNullOrWhiteSpace(urlNamespace) || string.IsNullOrWhiteSpace(mountPoint))
                    {
                        continue;
                    }

                    string root = urlNamespace!.TrimEnd('/') + "/";
                    if (!url.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string relative = Uri.UnescapeDataString(url.Substring(root.Length))
                        .Replace('/', Path.DirectorySeparatorChar);
                    return Path.Combine(mountPoint, relative);
                }
            }
            catch (Exception ex) when (ex is System.Security.SecurityException || ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Volume serial and file index on Windows; device and inode elsewhere (through Mono.Posix when
        /// it is there). Null when neither can be read: the hash alone then identifies the file.
        /// </summary>
        private static string? TryGetFileId(FileStream stream, string localPath)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return GetFileInformationByHandle(stream.SafeFileHandle, out ByHandleFileInformation info)
                    ? $"{info.VolumeSerialNumber:X8}-{info.FileIndexHigh:X8}{info.FileIndexLow:X8}"
                    : null;
            }

            try
            {
                Type? unixFileInfo = Type.GetType("Mono.Unix.UnixFileInfo, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
                if (unixFileInfo is null)
                {
                    return null;
                }

                object info = Activator.CreateInstance(unixFileInfo, localPath);
                object? device = unixFileInfo.GetProperty("Device")?.GetValue(info);
                object? inode = unixFileInfo.GetProperty("Inode")?.GetValue(info);
                return device is null || inode is null ? null : $"{device:X}-{inode:X}";
            }
            catch (Exception)
            {
                return null;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ByHandleFileInformation
        {
            public uint FileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            public uint FileIndexHigh;
            public uint FileIndexLow;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetFileInformationByHandle(SafeFileHandle file, out ByHandleFileInformation information);
    }
}
