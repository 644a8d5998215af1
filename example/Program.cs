using System;
using System.Windows.Forms;
using EmbeddedBrowser.Classes;
using EmbeddedBrowser.WinForms;

namespace EmbeddedBrowser.Example
{
    /// <summary>
    /// Opens a SimpleBrowser on the address given on the command line; given none, on a page held in
    /// memory whose script sets the window's title through a bound .NET object.
    /// </summary>
    internal static class Program
    {
        private const string Page =
            "<h1>EmbeddedBrowser</h1><p>This page is held in memory. Its script named this window.</p>"
            + "<script>app.setTitle('Hello from the page');</script>";

        [STAThread]
        private static void Main(string[] args)
        {
            var app = new App();
            var window = args.Length > 0
                ? new SimpleBrowser(args[0])
                : new SimpleBrowser(new LoadableHtml(new Uri("https://example.local/"), Page), new JavascriptBindingObject("app", app));
            app.Window = window;
            Application.Run(window);
        }
    }

    /// <summary>
    /// The object the page's script calls, as "app".
    /// </summary>
    public sealed class App
    {
        public Form Window { get; set; }

        public void SetTitle(string title)
        {
            Window.BeginInvoke((Action)(() => Window.Text = title));
        }
    }
}
