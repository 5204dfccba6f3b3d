using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using CleanupCustomAction;
using Microsoft.Win32;
using Xunit;

namespace Elsa.Tests.Cleanup;

/// <summary>
/// The uninstall clean-up, called as the Windows Installer calls the [RunInstaller] installer. The
/// application-data folders point at a folder of these tests' own while they run, so the clean-up
/// deletes nothing that other tests (the log file, settings) still hold.
/// </summary>
public class CleanupActionTests : IDisposable
{
    /// <summary>
    /// GetFolderPath resolves ApplicationData and LocalApplicationData from these variables, and
    /// Arrange asserts that redirect before anything is written.
    /// </summary>
    private static readonly string[] FolderVariables = { "XDG_CONFIG_HOME", "XDG_DATA_HOME" };
    private readonly string?[] _saved = new string?[FolderVariables.Length];

    public CleanupActionTests()
    {
        var home = Path.Combine(TemporaryHome.Root, "uninstall-" + Guid.NewGuid().ToString("N"));
        for (var i = 0; i < FolderVariables.Length; i++)
        {
            _saved[i] = Environment.GetEnvironmentVariable(FolderVariables[i]);
            // Each test instance gets its own folder, so one test's uninstall cannot remove
            // another test's files.
            Environment.SetEnvironmentVariable(FolderVariables[i], Path.Combine(home, FolderVariables[i]));
        }
        // The company key is removed before each test (with no error if it is missing), so keys
        // left by an earlier run do not decide the outcome.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\NORSADEX", false);
    }

    public void Dispose()
    {
        for (var i = 0; i < FolderVariables.Length; i++)
        {
            // Restores the saved values, including null, so later tests see the environment they
            // started with.
            Environment.SetEnvironmentVariable(FolderVariables[i], _saved[i]);
        }
    }

    private static string AppData(Environment.SpecialFolder folder) =>
        Path.Combine(Environment.GetFolderPath(folder), "Elsa");

    private static void Arrange()
    {
        // Guards the deletion below: the clean-up must only touch folders under the test root.
        Assert.StartsWith(TemporaryHome.Root, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\NORSADEX\Elsa\Settings"))
        {
            // A value under Settings makes the product key non-empty, so the uninstall has to
            // delete it as a tree.
            key.SetValue("AutoUpdate", "1");
        }
        foreach (var folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData })
        {
            Directory.CreateDirectory(Path.Combine(AppData(folder), "logs"));
            File.WriteAllText(Path.Combine(AppData(folder), "logs", "elsa.log"), "x");
        }
    }

    private static void Uninstall()
    {
        Installer installer = new CleanupAction();
        installer.Uninstall(new Hashtable());
    }

    [Fact]
    public void Uninstall_RemovesUserDataAndTheEmptyCompanyKey()
    {
        Arrange();

        Uninstall();

        Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\NORSADEX"));
        Assert.False(Directory.Exists(AppData(Environment.SpecialFolder.ApplicationData)));
        Assert.False(Directory.Exists(AppData(Environment.SpecialFolder.LocalApplicationData)));
    }

    [Fact]
    public void Uninstall_KeepsTheCompanyKeyWhenItHoldsAnotherProduct()
    {
        Arrange();
        // A sibling product key under the company key must survive. Only the company key's own
        // emptiness allows removing it.
        Registry.CurrentUser.CreateSubKey(@"Software\NORSADEX\Other")!.Close();

        Uninstall();

        using var company = Registry.CurrentUser.OpenSubKey(@"Software\NORSADEX");
        Assert.NotNull(company);
        using var other = company!.OpenSubKey("Other");
        Assert.NotNull(other);
        Assert.False(Directory.Exists(AppData(Environment.SpecialFolder.ApplicationData)));
    }
}
