// Stands in for elsa_license_key_cli.exe, the maker's licence-key checker that
// Authentication/LicenseKey/LicenseKeyCliChecker runs. It reads the same input from stdin
// ({"token", "public_key_set_json"}) and answers in the same form ({"status", "claims"}), but it
// holds no way to verify the maker's signature, so no key passes: the status is never "ok" and the
// claims are always null.
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.LicenseChecker;

internal static class Program
{
    private static int Main()
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        var status = Check(Console.In.ReadToEnd());
        Console.Out.Write(JsonConvert.SerializeObject(new JObject { ["status"] = status, ["claims"] = null }));
        return 0;
    }

    /// <summary>
    /// The reason the key is refused: the first check the input fails, or, when it is well
    /// formed, that its signature cannot be verified here.
    /// </summary>
    private static string Check(string input)
    {
        JObject request;
        try
        {
            request = JObject.Parse(input);
        }
        catch (JsonException)
        {
            return "invalid_input";
        }

        var parts = (request.Value<string>("token") ?? string.Empty).Split('.');
        if (parts.Length != 3 || parts.Any(p => p.Length == 0))
            return "malformed_token";

        JObject header;
        try
        {
            header = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[0])));
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return "malformed_token";
        }

        JArray keys;
        try
        {
            keys = JObject.Parse(request.Value<string>("public_key_set_json") ?? string.Empty)["Keys"] as JArray ?? new JArray();
        }
        catch (JsonException)
        {
            return "invalid_public_key_set";
        }

        var kid = header.Value<string>("kid");
        if (!keys.OfType<JObject>().Any(k => k.Value<string>("Kid") == kid))
            return "unknown_key";

        return "signature_not_verified";
    }

    private static byte[] FromBase64Url(string value)
    {
        var base64 = value.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
    }
}
