/*
 * These tests check navigation through CustomRequestHandler and the offscreen control. They cover
 * which schemes are cancelled, the question asked before a link with a scheme the browser cannot
 * open, and the certificate question for a self-signed https server. That question is tried with
 * each of its three answers. Dialogs.Answer presses the named button in the dialog with the given
 * title and returns text that includes the dialog's message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using CefSharp;
using EmbeddedBrowser.Classes;
using EmbeddedBrowser.Internal;
using Xunit;

namespace EmbeddedBrowser.Tests
{
    /// <summary>Which addresses load, which ask first, and untrusted certificates.</summary>
    public class NavigationPolicyTests
    {
        private static readonly Uri App = new Uri("https://app.local/index.html");

        [Fact]
        public void AnUnknownSchemeAsksBeforeOpening_AndLoadsNothing()
        {
            var control = Wait.Loaded(new Offscreen.BrowserControl(new LoadableHtml(App, "<p>app</p>")));
            // The counter is attached after the first load, so it counts only loads caused by the
            // myapp: address.
            var started = 0;
            control.PageLoadStart += (sender, e) => started++;

            // After "Do Not Open", nothing may start loading and the address must stay at the page
            // already shown.
            control.Address = "myapp://open";

            Assert.Contains("Link: myapp://open", Dialogs.Answer("Open External Application", "Do Not Open"));
            Assert.Equal(0, started);
            Assert.Equal(App.ToString(), control.Address);
        }

        [Fact]
        public void DeniedSchemesNeverLoad_BrowserAndStandardSchemesDo()
        {
            var handler = new CustomRequestHandler();

            // hxxp and hxxps are cancelled whatever their case. https, mailto: and an unknown
            // scheme such as dummy: are let through.
            Assert.True(handler.OnBeforeBrowse(null, null, null, new Request("hxxp://x"), false));
            Assert.True(handler.OnBeforeBrowse(null, null, null, new Request("HXXPS://x"), false));
            Assert.False(handler.OnBeforeBrowse(null, null, null, new Request("HTTPS://x"), false));
            Assert.False(handler.OnBeforeBrowse(null, null, null, new Request("mailto:someone@x"), false));
            Assert.False(handler.OnBeforeBrowse(null, null, null, new Request("dummy:"), false));

            // The handler answers false for both urls, so its return value never hands a url to
            // the system's handler.
            Assert.False(handler.OnProtocolExecution(null, null, "myapp://open"));
            Assert.False(handler.OnProtocolExecution(null, null, "about:blank"));
        }

        [Fact]
        public void ProceedingPastAnUntrustedCertificateLoadsIt_AndIsRemembered()
        {
            // The server uses a self-signed certificate, which the browser reports as an invalid
            // authority, as the message checked below states.
            using (var server = new LocalServer(new Dictionary<string, string> { ["/"] = "<script>var secure = true;</script>" }, LocalServer.SelfSignedCertificate.Value))
            {
                var control = Wait.Loaded(new Offscreen.BrowserControl("about:blank"));

                string message = null;
                // The dialog is answered inside the action that Wait.ForLoad runs, so the wait
                // covers the load that the answer lets go on.
                Wait.ForLoad(control, () =>
                {
                    control.LoadUrl(server.Url("/"));
                    message = Dialogs.Answer("Certificate Error", "Proceed (not recommended)");
                });
                Assert.Contains("The certificate of the page you are trying to access has an Invalid Authority.", message);
                Assert.Equal(true, Wait.Value(control, "secure"));

                // The choice to proceed is remembered, so the reload asks nothing and the page's
                // script runs again.
                Wait.ForLoad(control, () => control.ReloadPage(false)); // no question this time
                Assert.Equal(true, Wait.Value(control, "secure"));
            }
        }

        [Fact]
        public void NotProceedingIsRemembered_CancellingAsksAgain()
        {
            using (var server = new LocalServer(new Dictionary<string, string> { ["/"] = "<script>var secure = true;</script>" }, LocalServer.SelfSignedCertificate.Value))
            {
                var control = Wait.Loaded(new Offscreen.BrowserControl("about:blank"));
                Wait.ForLoad(control, () =>
                {
                    control.LoadUrl(server.Url("/"));
                    // After "Do Not Proceed" the page does not load, so no script can run. Loading
                    // the same server again asks nothing, because the refusal is remembered.
                    Dialogs.Answer("Certificate Error", "Do Not Proceed (recommended)");
                });
                Assert.False(control.CanExecuteJavascript);
                Wait.ForLoad(control, () => control.LoadUrl(server.Url("/"))); // no question this time
                Assert.False(control.CanExecuteJavascript);

                // This new control is asked although the first one refused this server, so the
                // remembered refusal does not carry over to it. Each of the two loads here asks
                // again after "Cancel", and neither lets scripts run.
                var other = Wait.Loaded(new Offscreen.BrowserControl("about:blank"));
                for (var i = 0; i < 2; i++)
                {
                    Wait.ForLoad(other, () =>
                    {
                        other.LoadUrl(server.Url("/"));
                        Dialogs.Answer("Certificate Error", "Cancel");
                    });
                    Assert.False(other.CanExecuteJavascript);
                }
            }
        }

        /// <summary>
        /// A minimal request in which only Url varies, with GET and no post data, which is all that
        /// OnBeforeBrowse is given here.
        /// </summary>
        private sealed class Request : IRequest
        {
            public Request(string url)
            {
                Url = url;
            }

            public string Url { get; private set; }
            public string Method { get { return "GET"; } }
            public NameValueCollection Headers { get; } = new NameValueCollection();
            public IPostData PostData { get { return null; } }
        }
    }
}
