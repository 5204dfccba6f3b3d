using System;
using System.IO;
using WordHost;
using Xunit;

namespace Elsa.Tests.Host;

/// <summary>
/// The add-in started as host/WordHost starts it (Word stand-in, VSTO start-up, ribbon XML, onLoad):
/// with no licence key, activation is refused and the ribbon keeps the tools closed.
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
            Assert.Equal(0, host.Failures);

            host.Call(RibbonCall.Parse("OnCheckBoxAddinStatusAction"));
            host.Pump(TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(10));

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
}
