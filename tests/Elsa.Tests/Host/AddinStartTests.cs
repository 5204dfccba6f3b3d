using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Elsa.Servers;
using Newtonsoft.Json.Linq;
using WordHost;
using Xunit;

namespace Elsa.Tests.Host;

/// <summary>
/// The add-in started as host/WordHost starts it (Word stand-in, VSTO start-up, ribbon XML, onLoad):
/// with no licence key, activation is refused and the ribbon keeps the tools closed; a click's UI event
/// reaches the analytics address of the settings.
/// </summary>
public class AddinStartTests
{
    [Fact]
    public void Start_RibbonCallbacksAllExist_AndActivationWithoutALicenceKeyIsRefused()
    {
        string path = Path.Combine(TemporaryHome.Root, "start.txt");
        File.WriteAllText(path, "第1条 この契約は、甲乙間の取引に適用する。\n");
        var host = new AddInHost(new StringWriter());
        host.OpenDocument(path);
        try
        {
            host.StartAddIn(typeof(Elsa.ThisAddIn));
            host.LoadRibbon();
            // No failures after loading means every callback the ribbon XML names was found.
            Assert.Equal(0, host.Failures);

            host.Call(RibbonCall.Parse("OnCheckBoxAddinStatusAction"));
            host.Pump(TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(10));

            // Without a licence key, activation is refused: the add-in stays inactive, it has no
            // services, and the task-pane button stays disabled.
            Assert.False(Elsa.ThisAddIn.Instance!.AddinActive);
            Assert.Null(Elsa.ThisAddIn.Instance.GetAddinServices());
            Assert.Equal(false, host.Call(RibbonCall.Parse("GetButtonEnabled:btnOpenEldaTaskPane")));
            Assert.Equal(0, host.Failures);
        }
        finally
        {
            host.Stop();
        }
    }

    [Fact]
    public void OverlayToggleClick_HidesTheOverlay_AndItsEventReachesTheAnalyticsAddress()
    {
        var url = new Uri(ConfigurationManager.AppSettings["GaMeasurementProtocolUrl"]);
        string data = Path.Combine(TemporaryHome.Root, "analytics-server");
        // The receiving server listens on the port of the configured analytics address, so the
        // event reaches it without changes to the settings.
        using var server = StandInServer.Start(url.Port, data);
        string path = Path.Combine(TemporaryHome.Root, "click.txt");
        File.WriteAllText(path, "第1条 この契約は、甲乙間の取引に適用する。\n");
        var host = new AddInHost(new StringWriter());
        host.OpenDocument(path);
        try
        {
            host.StartAddIn(typeof(Elsa.ThisAddIn));
            host.LoadRibbon();
            host.Call(RibbonCall.Parse("OnToggleOverlayAction:displayOverlayToggleButton"));
            Assert.Equal(false, host.Call(RibbonCall.Parse("GetOverlayVisible:displayOverlayToggleButton")));

            string received = Path.Combine(data, "analytics", "collect.jsonl");
            // Waits for a trailing newline, so a line that is still being written is never parsed.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(received) && File.ReadAllText(received).EndsWith("\n"), TimeSpan.FromSeconds(10)));
            // Exactly one line means the click produced exactly one event.
            var gaEvent = JObject.Parse(File.ReadAllLines(received).Single())["events"]!.Single();
            Assert.Equal("menu_click", (string?)gaEvent["name"]);
            Assert.Equal("displayOverlayToggleButton", (string?)gaEvent["params"]!["element_id"]);
        }
        finally
        {
            host.Stop();
        }
    }
}
