using System;
using System.IO;
using System.Linq;
using System.Threading;
using Elsa.Logging;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Elsa.Tests.Logging;

/// <summary>
/// The error report attaches the newest file named LogPrefix* in LogDirectory: what the add-in logs
/// has to land there.
/// </summary>
public class ElsaLoggerTests
{
    /// <summary>
    /// The add-in's log goes to LogDirectory under the LogPrefix name; this test finds the newest
    /// such file there and expects the logged marker and category name in it.
    /// </summary>
    [Fact]
    public void LoggedLine_LandsInTheNewestPrefixedFileOfTheLogDirectory()
    {
        var marker = "marker " + Guid.NewGuid().ToString("N");

        ElsaLogger.Instance.CreateLogger(nameof(ElsaLoggerTests)).LogWarning("{Marker}", marker);

        var logger = ElsaLogger.Instance;
        // The log must sit under the temporary home, so the test never reads or writes the real
        // user profile.
        Assert.StartsWith(TemporaryHome.Root, logger.LogDirectory);
        string? text = null;
        // The line may reach the file only after a delay, so the loop polls up to 50 times at 100
        // ms (about 5 s) and stops as soon as the marker is read.
        for (var i = 0; i < 50 && (text == null || !text.Contains(marker)); i++)
        {
            Thread.Sleep(100);
            var newest = Directory.Exists(logger.LogDirectory)
                ? Directory.GetFiles(logger.LogDirectory, logger.LogPrefix + "*").OrderByDescending(File.GetLastWriteTime).FirstOrDefault()
                : null;
            if (newest == null) continue;
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using var stream = new FileStream(newest, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            text = new StreamReader(stream).ReadToEnd();
        }

        Assert.Contains(marker, text);
        Assert.Contains(nameof(ElsaLoggerTests), text);
    }
}
