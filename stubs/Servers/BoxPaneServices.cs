// Stands in for the text correction (/api/chatgpt/correction) and the session start
// (/api/garratia/sessions) of the local Elsa server, which the Box pane (Forms/BoxForm) asks for
// through the Elsa server client. No AI correction or session service is rebuilt: the correction
// is a plain rule applied to the content sent, and a session is a new id for the value and file.
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Elsa.Servers;

internal sealed class BoxPaneServices
{
    private const string Success = "SUCCESS";

    public void Register(StandInServer server)
    {
        server.Map("POST", "/api/chatgpt/correction", Correction);
        server.Map("POST", "/api/garratia/sessions", StartSession);
    }

    /// <summary>
    /// The content corrected by a plain rule: runs of spaces (also full-width) become one space, a
    /// punctuation mark written twice or more in a row stays once, and the ends are trimmed.
    /// </summary>
    private static Reply Correction(Call call)
    {
        var content = call.Json.Value<string>("content");
        if (content == null)
            return Reply.Error(400, "no content");
        var corrected = Regex.Replace(Regex.Replace(content, "[ \\t　]+", " "), "([、。，．,.!?！？])\\1+", "$1").Trim();
        return Reply.Json(new JObject { ["status"] = Success, ["content"] = corrected });
    }

    /// <summary>
    /// A new session id for the value and file name sent; both are needed.
    /// </summary>
    private static Reply StartSession(Call call)
    {
        if (string.IsNullOrEmpty(call.Json.Value<string>("value")) || string.IsNullOrEmpty(call.Json.Value<string>("fileName")))
            return Reply.Error(400, "a session needs a value and a file name");
        return Reply.Json(new JObject { ["status"] = Success, ["session_id"] = Guid.NewGuid().ToString("N") });
    }
}
