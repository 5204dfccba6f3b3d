using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

// Mono's WinForms is not thread-safe across message loops, and several tests share the temporary
// application-data folders: the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Elsa.Tests;

/// <summary>
/// Points the home, application-data folders and Mono's registry at a temporary folder before any
/// test runs, so no test touches the real home.
/// </summary>
internal static class TemporaryHome
{
    public static string Root { get; private set; } = string.Empty;

    [ModuleInitializer]
    internal static void Initialize()
    {
        Root = Path.Combine(Path.GetTempPath(), "elsa-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("HOME", Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, ".local", "share"));
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, ".local", "share"));
        Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, ".config"));
        // Mono keeps HKCU under the home it read at start-up; point its user store here as well.
        typeof(Microsoft.Win32.Registry).Assembly.GetType("Microsoft.Win32.KeyHandler")
            ?.GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic)
            ?.SetValue(null, Path.Combine(Root, ".mono", "registry"));
    }
}
