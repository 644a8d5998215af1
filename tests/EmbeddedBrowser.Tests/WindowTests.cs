/*
 * Tests for the WinForms windows: each one opens a window, waits for its first page load, then
 * checks the shown text and layout, script evaluation, the context menu and printing, or sends a
 * request from the page through a RecordingClient.
 */
using System;
using System.Drawing;
using System.IO;
using EmbeddedBrowser.Classes;
using EmbeddedBrowser.WinForms;
using Xunit;

namespace EmbeddedBrowser.Tests
{
    /// <summary>The WinForms windows, under Xvfb.</summary>
    public class WindowTests
    {
        private static readonly Uri App = new Uri("https://app.local/");

        [Fact]
        public void SimpleBrowserShowsThePageFillingTheWindow_WithoutAContextMenu_AndPrintsIt()
        {
            using (var window = new SimpleBrowser(new LoadableHtml(App, "<h1>Hello</h1> <p>world</p><script>var shown = true;</script>")))
            {
                Wait.ForLoad(window.Browser, window.Show);
                var view = window.Browser.Controls[0];
                Wait.Until(() => view.Text == "Hello world");
                Assert.Equal(window.ClientSize, view.Size);
                Assert.Equal(42, Wait.Value(window.Browser, "6*7"));

                // If the menu stays hidden after Show, the view offers no context menu.
                view.ContextMenuStrip.Show(view, Point.Empty);
                Assert.False(view.ContextMenuStrip.Visible);

                var printed = new StringWriter();
                var output = Console.Out;
                // Print writes to standard output, so it is captured here, and the finally
                // restores it even if Print throws.
                Console.SetOut(printed);
                try
                {
                    window.Browser.Print();
                }
                finally
                {
                    Console.SetOut(output);
                }
                // The expected output is the page address, then the page's text, each on its own
                // line.
                Assert.Equal(App + Environment.NewLine + "Hello world" + Environment.NewLine, printed.ToString());
            }
        }

        [Fact]
        public void ApiSimpleBrowserSendsThePagesRequestsThroughItsClient()
        {
            var client = new RecordingClient("https://api.local/");
            using (var window = new ApiSimpleBrowser(client, new LoadableHtml(App, "<p>app</p>")))
            {
                Wait.ForLoad(window.Browser, window.Show);
                // 201 is RecordingClient's default Status, api.local comes from X-Handled-By, and
                // the body echoes the recorded request.
                Assert.Equal("201 text/plain api.local GET https://api.local/items", RecordingClient.Xhr(window.Browser, "GET", "https://api.local/items"));
            }
        }
    }
}
