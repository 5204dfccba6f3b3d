using System;
using System.Net.Http;
using System.Text;
using Elsa.Lib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Analytics;

/// <summary>
/// Posts each UI event to the Google Analytics Measurement Protocol (GA4) as it takes one:
/// {"client_id": ..., "events": [{"name": ..., "params": {...}}]}, to the address the app settings
/// give. The post runs in the background; a failure is logged and the click goes on.
/// </summary>
public sealed class GaMeasurementProtocolSender
{
    /// <summary>
    /// The appSettings key of the collect address (with its query, where the service needs one).
    /// </summary>
    public const string UrlSettingKey = "GaMeasurementProtocolUrl";

    private static readonly HttpClient Client = new();

    private readonly Uri _url;
    private readonly string _clientId;
    private readonly ExceptionCatcher _catcher;

    public GaMeasurementProtocolSender(Uri url, string clientId, ExceptionCatcher catcher)
    {
        _url = url;
        _clientId = clientId;
        _catcher = catcher;
    }

    public void Send(GaMeasurementProtocolUiEvent gaEvent)
    {
        var body = new JObject
        {
            ["client_id"] = _clientId,
            ["events"] = new JArray
            {
                new JObject
                {
                    ["name"] = gaEvent.EventName,
                    ["params"] = new JObject
                    {
                        ["ui_location"] = gaEvent.UiLocation,
                        ["ui_label"] = gaEvent.UiLabel,
                        ["element_id"] = gaEvent.ElementId,
                        ["click_mode"] = gaEvent.ClickMode,
                        ["attributes"] = gaEvent.Attributes
                    }
                }
            }
        }.ToString(Formatting.None);
        _catcher.RunAsyncInBackground(nameof(Send), async () =>
        {
            using var content = new StringContent(body, Encoding.UTF8, "application/json");
            using var response = await Client.PostAsync(_url, content);
            response.EnsureSuccessStatusCode();
        });
    }
}
