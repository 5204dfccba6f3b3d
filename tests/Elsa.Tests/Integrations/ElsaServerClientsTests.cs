using System.Linq;
using System.Threading.Tasks;
using Elsa.Plugins.Hlink;
using Elsa.Services;
using Elsa.Services.ElsaServer;
using Elsa.Services.Hlink;
using Newtonsoft.Json.Linq;
using Xunit;
using Reply = Elsa.Tests.Integrations.ScriptedServer.Reply;

namespace Elsa.Tests.Integrations;

/// <summary>
/// The clients of the local Elsa server, each through ElsaServerService (not yet marked running,
/// so each first waits for the server) to a ScriptedServer. Failures are logged, hence the
/// collection. SharePointIntegrationHttpService has no test here: its token storage derives its
/// key from WindowsIdentity.User, which Mono does not implement.
/// </summary>
[Collection("User data folders")]
public class ElsaServerClientsTests
{
    [Fact]
    public async Task Hlink_ParsesTheText_IntoTheStatuteLinksTheServerFound()
    {
        using var server = new ScriptedServer(_ => Reply.Json(
            "{\"status\":\"01\",\"result\":[{\"paragraphs\":[{\"Text\":{\"poskey\":\"p1\",\"text\":\"民法第九十条による。\",\"offset\":0," +
            "\"link_info_list\":[{\"link_type\":\"Stkd\",\"offset\":0,\"length\":6,\"hou_cd\":\"129\",\"hou_name\":\"民法\",\"poskey_from\":\"0090\"}]}}]}]}"));
        using var elsaServer = new ElsaServerService(server.BaseAddress);
        using var service = new HlinkHttpService(elsaServer);

        var response = await service.Parse("民法第九十条による。");

        var link = response!.Results.Single().Paragraphs.Single().Text!.Links.Single();
        Assert.Equal(LinkType.Stkd, link.LinkType);
        Assert.Equal(("民法", "129", 0UL, 6UL, "0090"), (link.HouName, link.HouCd, link.Offset, link.Length, link.PoskeyFrom));
        Assert.Equal("/api/hlink/parse", server.Requests.Single().PathAndQuery);
        Assert.Equal("民法第九十条による。", (string?)JObject.Parse(server.Requests.Single().Text)["parseText"]);
    }

    [Fact]
    public async Task DocumentSearch_FindsTheDocumentsThatHoldTheKeyword()
    {
        using var server = new ScriptedServer(_ => Reply.Json(
            "{\"status\":\"success\",\"results\":[{\"filePath\":\"/docs/lease.docx\",\"firstMatch\":{\"lines\":[\"本契約は次のとおり\"]},\"modifiedAt\":1700000000}]}"));
        using var elsaServer = new ElsaServerService(server.BaseAddress);
        var service = new RgoService(elsaServer);
        var args = new RgoSearchArgs("契約", new[] { "/docs" }, new RgoSearchOptions(false, 10, new[] { ".docx" }));

        var result = await service.SearchDocumentsCancellableAsync(args);

        var hit = result!.Results!.Single();
        Assert.Equal("/docs/lease.docx", hit.FilePath);
        Assert.Equal("本契約は次のとおり", hit.FirstMatch!.Lines.Single());
        var request = server.Requests.Single();
        Assert.Equal("/api/rgo/search", request.PathAndQuery);
        var body = JObject.Parse(request.Text);
        Assert.Equal("契約", (string?)body["pattern"]);
        Assert.Equal("/docs", (string?)body["paths"]![0]);
        Assert.Equal(".docx", (string?)body["options"]!["extensions"]![0]);
    }

    [Fact]
    public async Task DocumentSearch_OnAServerErrorStatus_GivesNoResult()
    {
        using var server = new ScriptedServer(_ => Reply.Json("{\"status\":\"error\",\"message\":\"index unavailable\"}", 500));
        using var elsaServer = new ElsaServerService(server.BaseAddress);
        var service = new RgoService(elsaServer);

        var result = await service.SearchDocumentsCancellableAsync(new RgoSearchArgs("契約", new[] { "/docs" }, new RgoSearchOptions(false, 10, new[] { ".docx" })));

        Assert.Null(result);
        Assert.Single(server.Requests);
    }
}
