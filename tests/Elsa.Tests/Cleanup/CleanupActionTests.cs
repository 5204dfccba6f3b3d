using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using CleanupCustomAction;
using Microsoft.Win32;
using Xunit;

namespace Elsa.Tests.Cleanup;

/// <summary>
/// The uninstall clean-up, called as the Windows Installer calls the [RunInstaller] installer.
/// </summary>
[Collection(nameof(CleanupActionTests))]
public class CleanupActionTests
{
    private static string AppData(Environment.SpecialFolder folder) =>
        Path.Combine(Environment.GetFolderPath(folder), "Elsa");

    private static void Arrange()
    {
        Assert.StartsWith(TemporaryHome.Root, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\NORSADEX\Elsa\Settings"))
        {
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
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\NORSADEX", false);
        Arrange();

        Uninstall();

        Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\NORSADEX"));
        Assert.False(Directory.Exists(AppData(Environment.SpecialFolder.ApplicationData)));
        Assert.False(Directory.Exists(AppData(Environment.SpecialFolder.LocalApplicationData)));
    }

    [Fact]
    public void Uninstall_KeepsTheCompanyKeyWhenItHoldsAnotherProduct()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\NORSADEX", false);
        Arrange();
        Registry.CurrentUser.CreateSubKey(@"Software\NORSADEX\Other")!.Close();

        Uninstall();

        using var company = Registry.CurrentUser.OpenSubKey(@"Software\NORSADEX");
        Assert.NotNull(company);
        using var other = company!.OpenSubKey("Other");
        Assert.NotNull(other);
        Assert.False(Directory.Exists(AppData(Environment.SpecialFolder.ApplicationData)));
    }
}

/// <summary>
/// The clean-up deletes the Elsa folders that other tests write to (logs, settings), so it runs
/// alone, after the tests that run in parallel.
/// </summary>
[CollectionDefinition(nameof(CleanupActionTests), DisableParallelization = true)]
public class CleanupActionTestsCollection
{
}
