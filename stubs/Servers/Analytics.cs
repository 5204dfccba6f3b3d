// Stands in for the Google Analytics Measurement Protocol (GA4) collect endpoint, to which the
// add-in's GaMeasurementProtocolSender posts the ribbon's and menus' UI events. It answers as the
// service does (204, nothing in the body) and keeps each body it received, one JSON line each, in
// <data>/analytics/collect.jsonl, so a run can read what was sent.
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Elsa.Servers;

internal sealed class Analytics
{
    private readonly StandInServer _server;

    public Analytics(StandInServer server)
    {
        _server = server;
    }

    public void Register()
    {
        // Any path prefix: the address in the settings may name one.
        _server.Map("POST", "(?<base>.*)/mp/collect", Collect);
    }

    /// <summary>
    /// A body that is not JSON is refused (400, as the server's plumbing answers malformed JSON).
    /// </summary>
    private Reply Collect(Call call)
    {
        var line = call.Json.ToString(Formatting.None);
        var folder = Directory.CreateDirectory(Path.Combine(_server.DataFolder, "analytics")).FullName;
        File.AppendAllText(Path.Combine(folder, "collect.jsonl"), line + "\n", new UTF8Encoding(false));
        return Reply.Empty(204);
    }
}
