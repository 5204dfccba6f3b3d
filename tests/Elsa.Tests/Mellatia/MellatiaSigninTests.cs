using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elsa.Authentication.Cognito;
using Elsa.Authentication.Cognito.Signin;
using Elsa.AutoUpdate.Client;
using Elsa.Forms.SigninForm;
using Elsa.Lib;
using Elsa.Parameters.Monitoring;
using Elsa.Servers;
using Elsa.Services.Dispatcher;
using Elsa.Tests.WebView;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace Elsa.Tests.Mellatia;

/// <summary>
/// Sign-in in the Mellatia edition (Managed Login off), which this edition does not start: the
/// authentication service made as the add-in makes it in that edition signs in through the add-in's
/// sign-in window against the sign-in stand-in at the settings' CognitoDomain.
/// </summary>
[Collection("User data folders")]
public class MellatiaSigninTests
{
    [Fact]
    public void SignIn_ThroughTheWindow_StoresTheStandInUser_AndAWindowClosedWithoutACodeSignsNoOneIn()
    {
        UiThread.Run(() =>
        {
            var appSettings = ConfigurationManager.AppSettings;
            using var server = StandInServer.Start(new Uri(appSettings["CognitoDomain"]).Port, Path.Combine(TemporaryHome.Root, "signin-server"));
            using var authentication = AuthenticationServiceFactory.Create(appSettings["CognitoClientId"], "local", new ExceptionCatcher(),
                new AddinDispatcherService(), new ConstantMonitoringParameters(),
                new AutoUpdateClient(appSettings["ElsaServerUrl"], "1.0.0", false, () => false), () => false,
                mellatiaAuthentication: true, useLicenseKey: false,
                new ManagedLoginSettings(true, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, [], TimeSpan.Zero),
                isDevMode: false, unsafeBypassAuthE2eOnly: false);

            // The sign-in window, once its page is at the sign-in address.
            CoreWebView2 SigninPage(out SigninForm window)
            {
                SigninForm? form = null;
                UiThread.PumpUntil(() => (form = Application.OpenForms.OfType<SigninForm>().SingleOrDefault())?.Controls
                    .OfType<WebView2>().Single().CoreWebView2?.Source.Contains("/oauth2/authorize") == true);
                window = form!;
                return form!.Controls.OfType<WebView2>().Single().CoreWebView2!;
            }

            var signin = authentication.TrySigninAsync(CancellationToken.None);
            var page = SigninPage(out _);
            // The browser's part: the stand-in signs the local user in and redirects with a code.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var redirect = Task.Run(() => browser.GetAsync(page.Source)).Result.Headers.Location;
            page.RaiseNavigationStarting(redirect.ToString());
            UiThread.PumpUntil(() => signin.IsCompleted, 30);

            Assert.Equal(Environment.UserName, signin.Result?.Username);
            Assert.Equal(Environment.UserName, authentication.GetTokenProvider().GetAuthTokenInfo()?.Username);
            Assert.Empty(Application.OpenForms.OfType<SigninForm>());

            var closed = authentication.TrySigninAsync(CancellationToken.None);
            SigninPage(out var window);
            window.Close();
            UiThread.PumpUntil(() => closed.IsCompleted);

            Assert.Null(closed.Result);
            Assert.Null(authentication.GetTokenProvider().GetAuthTokenInfo());
        });
    }
}
