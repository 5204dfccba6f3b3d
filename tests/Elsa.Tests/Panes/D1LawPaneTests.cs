using Elsa.Forms.D1LawForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Tests.WebView;
using Elsa.Utils;
using Xunit;

namespace Elsa.Tests.Panes;

public class D1LawPaneTests
{
    [Fact]
    public void D1LawPane_OpensTheD1FreeArticleThePageAsksFor()
    {
        UiThread.Run(() =>
        {
            using var pane = new D1LawTaskPane(new UserId.UserId("user"), new ExceptionCatcher(), new MessageDispatcher(null, null), 0);
            var page = PaneOverlay.PageOf(pane);
            // The message is raised only once the pane shows its own page, so the next source
            // change can only come from that message.
            UiThread.PumpUntil(() => page.Source == "https://app.local/d1law/index.html");

            page.RaiseWebMessageReceived("{\"type\":\"openD1FreeArticle\",\"payload\":{\"houCd\":\"322AC0000000089\",\"ichiKey\":\"1_0_0\"}}");

            UiThread.PumpUntil(() => page.Source != "https://app.local/d1law/index.html");
            // The expected address comes from the same helper, with an empty third argument.
            Assert.Equal(D1FreeUrlHelper.CreateUrl("322AC0000000089", "1_0_0", string.Empty), page.Source);
        });
    }
}
