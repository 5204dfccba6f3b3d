using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Elsa.Settings.Interfaces;
using Elsa.Settings.Services;
using Xunit;

namespace Elsa.Tests.Settings;

/// <summary>
/// Settings saved through ISettings are in the file under the application-data folder, so the next
/// start (a new service over the same folder) reads them back.
/// </summary>
public class SettingsServiceTests
{
    [Fact]
    public void SavedSettings_AreReadBackByTheNextStart()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Elsa", Guid.NewGuid().ToString("N"));
        Assert.StartsWith(TemporaryHome.Root, folder);
        ISettings settings = new SettingsService(folder, "gemini");

        settings.DiffViewerSwapLeftRight = true;
        settings.SetObject("dismissedAlerts", new HashSet<string> { "trial-ended" });

        // The file is written in the background: wait for it.
        ISettings next = new SettingsService(folder, "gemini");
        for (var i = 0; i < 50 && next.GetObject<HashSet<string>>("dismissedAlerts") == null; i++)
        {
            Thread.Sleep(100);
            next = new SettingsService(folder, "gemini");
        }

        Assert.True(File.Exists(Path.Combine(folder, "gemini-settings.json")));
        Assert.True(next.DiffViewerSwapLeftRight);
        Assert.Equal(new HashSet<string> { "trial-ended" }, next.GetObject<HashSet<string>>("dismissedAlerts"));
    }

    [Fact]
    public void StoredObjectOfAnotherShape_ReadsAsNull()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Elsa", Guid.NewGuid().ToString("N"));
        ISettings settings = new SettingsService(folder, "gemini");

        settings.SetObject("dismissedAlerts", new HashSet<string> { "trial-ended" });

        Assert.Null(settings.GetObject<Dictionary<string, int>>("dismissedAlerts"));
    }
}
