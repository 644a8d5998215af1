// Stand-in for CefSharp's WebBrowserExtensions: the IWebBrowser methods EmbeddedBrowser calls,
// handed to the control's BrowserCore.
using System;
using System.Text;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        private static BrowserCore Core(IWebBrowser browser)
        {
            return ((IBrowserHost)browser).Core;
        }

        /// <summary>Registers the html at the url with the ResourceHandlerFactory and loads it; false when that is no DefaultResourceHandlerFactory.</summary>
        public static bool LoadHtml(this IWebBrowser browser, string html, string url, Encoding encoding)
        {
            return Core(browser).LoadHtml(html, url, encoding);
        }

        public static void LoadString(this IWebBrowser browser, string html, string url)
        {
            Core(browser).LoadHtml(html, url, Encoding.UTF8);
        }

        public static void Back(this IWebBrowser browser)
        {
            Core(browser).Back();
        }

        public static void Forward(this IWebBrowser browser)
        {
            Core(browser).Forward();
        }

        public static void Reload(this IWebBrowser browser, bool ignoreCache)
        {
            // ignoreCache is ignored, whereas CefSharp bypasses its cache only when the flag is
            // true.
            Core(browser).Reload();
        }

        public static void Stop(this IWebBrowser browser)
        {
            Core(browser).Stop();
        }

        public static void Print(this IWebBrowser browser)
        {
            Core(browser).Print();
        }

        /// <summary>Runs inline script.</summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null)
        {
            return Core(browser).EvaluateScriptAsync(page => page.Evaluate(script, timeout));
        }

        /// <summary>Calls the named function with the arguments.</summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, TimeSpan? timeout, string methodName, params object[] args)
        {
            return Core(browser).EvaluateScriptAsync(page => page.Call(methodName, args, timeout));
        }

        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
            // The script runs on the calling thread before this returns, where CefSharp only sends
            // it off and returns at once.
            Core(browser).ExecuteScript(page => page.Evaluate(script, null));
        }

        public static void ExecuteScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
            Core(browser).ExecuteScript(page => page.Call(methodName, args, null));
        }
    }
}
