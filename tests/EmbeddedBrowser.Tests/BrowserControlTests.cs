/*
 * These tests drive Offscreen.BrowserControl through a whole page life. They browse pages from a
 * LocalServer and show LoadableHtml with no server. They also run scripts before and after the
 * page can run them, and call .NET objects bound into the page. Each action that starts a load is
 * wrapped in Wait.ForLoad or preceded by Wait.Loaded, so the check that follows sees the finished
 * load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using EmbeddedBrowser.Classes;
using Xunit;

namespace EmbeddedBrowser.Tests
{
    /// <summary>Browsing, html, scripts and bindings, through the Offscreen control.</summary>
    public class BrowserControlTests
    {
        private static readonly Uri App = new Uri("https://app.local/index.html");

        [Fact]
        public void BrowsesBackAndForth_ReloadsAndStops()
        {
            using (var server = new LocalServer(new Dictionary<string, string> { ["/one"] = "one", ["/two"] = "two" }))
            {
                var control = new Offscreen.BrowserControl(server.Url("/one"));
                var initialized = false;
                var events = new StringBuilder();
                // The handlers are attached before the first load is awaited, so its events are
                // caught, and exactly one start and one end are expected.
                control.BrowserInitialized += (sender, e) => initialized = true;
                control.PageLoadStart += (sender, e) => events.Append("start ");
                control.PageLoadEnd += (sender, e) => events.Append("end ");

                Wait.Loaded(control);
                Assert.True(initialized && control.BrowserIsInitialized);
                Assert.Equal("start end ", events.ToString());

                // After /two is loaded, /one sits behind it in history. Back returns to /one, and
                // Forward returns to /two, which is the newest entry, so CanGoForward becomes
                // false.
                Wait.ForLoad(control, () => control.LoadUrl(server.Url("/two")));
                Assert.True(control.CanGoBack);
                Wait.ForLoad(control, control.Back);
                Assert.Equal(server.Url("/one"), control.Address);
                Assert.True(control.CanGoForward);
                Wait.ForLoad(control, control.Forward);
                Assert.Equal(server.Url("/two"), control.Address);
                Assert.False(control.CanGoForward);

                events.Clear();
                // A reload raises the same start and end pair as a first load.
                Wait.ForLoad(control, () => control.ReloadPage(false));
                Assert.Equal("start end ", events.ToString());

                // Setting Address starts a load just as LoadUrl does. BrowserIsLoading is checked
                // right after Stop without any wait, so Stop must clear it at once.
                control.Address = server.Url("/slow");
                Wait.Until(() => control.BrowserIsLoading);
                control.Stop();
                Assert.False(control.BrowserIsLoading);

                // This control is disposed straight after construction. Even after 500 ms no
                // PageLoadStart may arrive from it, which proves that disposing stops the pending
                // initialization.
                var closed = new Offscreen.BrowserControl(server.Url("/one"));
                closed.PageLoadStart += (sender, e) => events.Append("closed ");
                closed.Dispose();
                Thread.Sleep(500);
                Assert.DoesNotContain("closed", events.ToString());
            }
        }

        [Fact]
        public void ShowsLoadableHtmlWithoutAServer_RegisteredLoadedOrAsAString()
        {
            // Html given at construction loads at its own address with no server, and its script's
            // variable is then read back.
            var control = Wait.Loaded(new Offscreen.BrowserControl(new LoadableHtml(App, "<script>var page = 'constructed';</script>")));
            Assert.Equal("constructed", Wait.Value(control, "page"));

            // The Latin-1 html is registered, then loaded through its Url. Reading back 'café'
            // intact shows that the text was not garbled by its encoding.
            var latin1 = new LoadableHtml(new Uri("https://app.local/registered.html"), "<script>var page = 'café';</script>", Encoding.GetEncoding("ISO-8859-1"));
            Assert.True(latin1.RegisterWithBrowser(control));
            Wait.ForLoad(control, () => control.LoadUrl(latin1.Url.ToString()));
            Assert.Equal("café", Wait.Value(control, "page"));

            Wait.ForLoad(control, () => control.LoadString("<script>var page = 'string';</script>", "https://app.local/string.html"));
            Assert.Equal("string", Wait.Value(control, "page"));

            Wait.ForLoad(control, () => control.LoadHtml(new LoadableHtml(new Uri("https://app.local/html.html"), "<script>var page = 'html';</script>")));
            Assert.Equal("html", Wait.Value(control, "page"));
        }

        [Fact]
        public void LoadableHtmlTakesAbsoluteHttpAddresses_AndConvertsItsEncodingToUtf8()
        {
            // A null address throws ArgumentNullException. A relative address or any scheme other
            // than http or https throws FormatException.
            Assert.Throws<ArgumentNullException>(() => new LoadableHtml(null, "x"));
            Assert.Throws<FormatException>(() => new LoadableHtml(new Uri("/page", UriKind.Relative), "x"));
            Assert.Throws<FormatException>(() => new LoadableHtml(new Uri("ftp://host/page"), "x"));

            LoadableHtml html;
            // TryCreate refuses text that is not an address and also a file: address, and it
            // leaves html null when it refuses.
            Assert.False(LoadableHtml.TryCreate("no address", "x", out html));
            Assert.False(LoadableHtml.TryCreate("file:///tmp/page.html", "x", out html));
            Assert.Null(html);
            Assert.True(LoadableHtml.TryCreate("http://host/page", "x", out html));
            Assert.Equal(Encoding.UTF8, html.HtmlTextEncoding);

            // A Latin-1 "café" comes back unchanged in UTF-8. ASCII has no é, so the text was
            // stored as "caf?". Null html gives null.
            Assert.Equal("café", new LoadableHtml(App, "café", Encoding.GetEncoding("ISO-8859-1")).GetHtmlInUTF8());
            Assert.Equal("caf?", new LoadableHtml(App, "café", Encoding.ASCII).GetHtmlInUTF8());
            Assert.Null(new LoadableHtml(App, null, Encoding.ASCII).GetHtmlInUTF8());
        }

        [Fact]
        public void RunsScriptsInlineAndAsFunctionCalls_OnceThePageCanRunThem()
        {
            // Until the page has loaded, the control cannot run scripts. EvaluateScriptAsync
            // reports failure with this message, and ExecuteScriptAsync returns false.
            var control = new Offscreen.BrowserControl(new LoadableHtml(App, "<script>function add(a, b) { return a + b; }</script>"));
            var early = Wait.For(control.EvaluateScriptAsync(null, "add", 2, 3));
            Assert.False(early.Success);
            Assert.Equal("Unable to execute Javascript in the browser.", early.Message);
            Assert.False(Wait.For(control.ExecuteScriptAsync("x = 1")));

            Wait.Loaded(control);
            // With a null timeout, a function name and its arguments, the call is add(2, 3) = 5. A
            // bare expression such as "6*7" evaluates to 42.
            Assert.Equal(5, Wait.For(control.EvaluateScriptAsync(null, "add", 2, 3)).Result);
            Assert.Equal(42, Wait.Value(control, "6*7"));

            // A script error fails with a message that names the missing function. The one-second
            // timeout ends the endless loop as a failure.
            var error = Wait.For(control.EvaluateScriptAsync(null, "nosuch()"));
            Assert.False(error.Success);
            Assert.Contains("nosuch", error.Message);
            Assert.False(Wait.For(control.EvaluateScriptAsync(TimeSpan.FromSeconds(1), "while (true) { }")).Success);

            Assert.True(Wait.For(control.ExecuteScriptAsync("x = 1")));
            // ExecuteScriptAsync with arguments calls add(1, 2) but reports only whether the call
            // succeeded. The x read below comes from the earlier "x = 1".
            Assert.True(Wait.For(control.ExecuteScriptAsync("add", 1, 2)));
            Assert.Equal(1, Wait.Value(control, "x"));
        }

        [Fact]
        public void BoundObjectsAreCallableFromThePage_AndTheirCallbacksCallBack()
        {
            // calc is bound synchronously, so calc.add(2, 3) returns 5 directly. calcAsync is
            // bound with true, so its add returns a promise that resolves to 9. The page hands
            // calc.subscribe a function, which calc keeps as Callback. Running it with 4 computes
            // n * 10 in the page and gives 40.
            var calc = new Calculator();
            var control = Wait.Loaded(new Offscreen.BrowserControl(null, new LoadableHtml(App,
                "<script>var sum = calc.add(2, 3); var later; calcAsync.add(4, 5).then(function (r) { later = r; });"
                + " calc.subscribe(function (n) { return n * 10; });</script>"),
                new[] { new JavascriptBindingObject("calc", calc), new JavascriptBindingObject("calcAsync", new Calculator(), true) }));

            Assert.Equal(5, Wait.Value(control, "sum"));
            Assert.Equal(9, Wait.Value(control, "later"));
            Assert.Equal(40, Wait.For(calc.Callback.ExecuteAsync(4)).Result);
        }
    }
}
