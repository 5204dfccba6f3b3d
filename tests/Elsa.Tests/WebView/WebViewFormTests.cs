using System.Linq;
using System.Windows.Forms;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.LicenceKeyForm;
using Elsa.Forms.WelcomeForm;
using Elsa.Lib;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elsa.Tests.WebView;

/// <summary>
/// Forms made as the add-in makes them load their page in the WebView2 stand-in; a message the page
/// posts reaches the form, and the form's answer or its effect is checked.
/// </summary>
public class WebViewFormTests
{
    private static CoreWebView2 PageOf(Form form)
    {
        var webView = form.Controls.OfType<WebView2>().Single();
        // CoreWebView2 is set only once the control finishes initializing, so it has to be pumped
        // for.
        UiThread.PumpUntil(() => webView.CoreWebView2 != null);
        return webView.CoreWebView2!;
    }

    [Fact]
    public void WelcomePage_LoadsWithTheStartScript_AndClosesWhenThePageAsks()
    {
        UiThread.Run(() =>
        {
            // As the ribbon's "show welcome page" button makes it.
            var form = new WelcomeForm(new FormSettings { IsOtelEnabled = true, Version = "1.2.3" }, new ExceptionCatcher());
            var page = PageOf(form);
            // Source stays "about:blank" until the form has navigated to its own page.
            UiThread.PumpUntil(() => page.Source != "about:blank");

            Assert.Equal("https://app.local/" + src.ej, page.Source);
            // app.local is mapped to the add-in's base directory, so the page is served from the
            // folder the add-in runs from.
            Assert.Equal(System.AppDomain.CurrentDomain.BaseDirectory, page.VirtualHostMappings["app.local"]);
            var script = Assert.Single(page.DocumentCreatedScripts);
            Assert.StartsWith("window.elsaSettings = ", script);
            // The script has the form "window.elsaSettings = {json};", so the prefix and the
            // trailing semicolon are removed before parsing.
            var settings = JObject.Parse(script.Substring("window.elsaSettings = ".Length).TrimEnd(';'));
            // No user id is given to WelcomeForm, so it reports UnknownUser.
            Assert.Equal("UnknownUser", (string?)settings["userId"]);
            Assert.True((bool)settings["isOtelEnabled"]!);
            Assert.Equal("1.2.3", (string?)settings["version"]);

            page.RaiseWebMessageReceived("{\"type\":\"" + src.en + "\"}");

            // The form is disposed while the message is still being handled, with no pumping in
            // between.
            Assert.True(form.IsDisposed);
        });
    }

    [Fact]
    public void LicenseKeyPage_IsToldAKeyThatCannotBeVerifiedIsRefused()
    {
        UiThread.Run(() =>
        {
            var form = new LicenseKeyForm(new ExceptionCatcher());
            var page = PageOf(form);
            UiThread.PumpUntil(() => page.Source != "about:blank");
            Assert.Equal("https://app.local/index.html", page.Source);

            page.RaiseWebMessageReceivedFromString(
                "{\"type\":\"LicenseKeyMessage\",\"payload\":{\"licenseKey\":\"not-a-key\",\"licenseKeyName\":\"Office\",\"messageId\":7}}");

            var answer = JObject.Parse(Assert.Single(page.PostedWebMessages));
            Assert.Equal("LicenseKeyValidationResultMessage", (string?)answer["type"]);
            // The answer repeats messageId 7, so the page can match it to its request.
            Assert.Equal(7, (int)answer["messageId"]!);
            Assert.Equal("denied", (string?)answer["payload"]!["status"]);
            Assert.Equal("license_claims_parse_failure", (string?)answer["payload"]!["reason"]);
            // A refused key leaves the form open, so it is disposed here.
            form.Dispose();
        });
    }
}
