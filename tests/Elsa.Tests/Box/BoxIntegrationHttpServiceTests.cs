using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Elsa.Services.BoxIntegrationService;
using Elsa.Tests.Integrations;
using Xunit;

namespace Elsa.Tests.Box;

/// <summary>
/// BoxIntegrationHttpService against the server stand-in's Box module. Failures are logged, hence the collection.
/// </summary>
[Collection("User data folders")]
public class BoxIntegrationHttpServiceTests
{
    /// <summary>
    /// Uploads to folder "0", then lists folder "0". The listed item must carry the id that the
    /// upload returned, and the bytes must reach the server's box folder unchanged.
    /// </summary>
    [Fact]
    public async Task UploadedDocument_LandsInTheBoxFolder_AndIsListedThere()
    {
        // The text is non-ASCII, so the byte comparison also shows that nothing was re-encoded on
        // the way.
        var document = Encoding.UTF8.GetBytes("民法第709条");
        using var server = new LocalServer();
        using var service = new BoxIntegrationHttpService(server);

        var upload = await service.UploadFileAsync("token-1", "0", "Report.docx", document);
        var items = await service.GetFolderItemsAsync("token-1", "0");

        var listed = Assert.Single(items);
        Assert.Equal(("file", upload!.FileId, "Report.docx"), (listed.Type, listed.Id, listed.Name));
        Assert.Equal(document, File.ReadAllBytes(Path.Combine(server.DataFolder, "box", "Report.docx")));
    }

    [Fact]
    public async Task FolderListing_OnAServerErrorStatus_ReturnsNoItems()
    {
        using var server = new LocalServer();
        using var service = new BoxIntegrationHttpService(server);

        // The stand-in answers 404 for a folder it does not hold.
        var items = await service.GetFolderItemsAsync("token-1", "77");

        // A 404 yields an empty list rather than null or an exception, so callers can enumerate
        // the result directly.
        Assert.Empty(items!);
    }

    [Fact]
    public async Task AccessToken_IsFetchedWithTheStoredRefreshToken_AndStoredWithoutLosingIt()
    {
        // A fresh key per run, so stored tokens from other runs cannot leak into this test.
        var keyPath = "Software\\Welrero\\Elsa\\BoxTest-" + Guid.NewGuid().ToString("N");
        var tokens = new BoxTokenStorage(keyPath);
        tokens.SaveTokens("old-access", "refresh-1", null);
        using var server = new LocalServer();
        using var service = new BoxIntegrationHttpService(server, tokens, new BoxCredentialsStorage(keyPath));

        // The refresh must use "refresh-1". Saving the new access token must keep the refresh
        // token, because the refresh token was passed in and is still expected afterwards.
        var result = await service.GetAccessTokenAsync();

        Assert.NotEqual("old-access", result?.AccessToken);
        Assert.Equal(result?.AccessToken, tokens.GetAccessToken());
        Assert.Equal("refresh-1", tokens.GetRefreshToken());
        // The stored expiry must be about an hour from now. The window runs from 59 to 61 minutes
        // to allow for clock drift during the call.
        Assert.InRange(tokens.GetExpiresAt()!.Value, DateTimeOffset.UtcNow.AddMinutes(59), DateTimeOffset.UtcNow.AddMinutes(61));
    }
}
