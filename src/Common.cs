using System;
using System.Text;

using CefSharp;

using EmbeddedBrowser.Enums;
using EmbeddedBrowser.Interfaces;
using EmbeddedBrowser.Internal;

namespace EmbeddedBrowser
{
    internal static class Common
    {
        public static DefaultResourceHandlerFactory GetResourceHandlerFactoryIfDefault(this IBrowserControl browser)
        {
            try
            {
                switch (browser.BrowserControlType)
                {
                    case BrowserControlType.Offscreen:
                        return ((Offscreen.BrowserControl)browser)._browser.ResourceHandlerFactory as DefaultResourceHandlerFactory;

                    case BrowserControlType.WinForms:
                        return ((WinForms.BrowserControl)browser)._browser.ResourceHandlerFactory as DefaultResourceHandlerFactory;

#if WPF
                    case BrowserControlType.Wpf:
                        return ((Wpf.BrowserControl)browser)._browser.ResourceHandlerFactory as DefaultResourceHandlerFactory;
#endif
                }
            }
            catch { }

            return null;
        }

        public static bool RegisterHtmlWithBrowser(this ILoadableHtml loadableHtml, IBrowserControl browser)
        {
            try
            {
                var resourceHandlerFactory = browser.GetResourceHandlerFactoryIfDefault();
                if (resourceHandlerFactory == null)
                {
                    return false;
                }

                if (loadableHtml.Html == null)
                {
                    resourceHandlerFactory.UnregisterHandler(loadableHtml.Url.ToString());
                    return true;
                }

                var resourceHandler = ResourceHandler.FromString(loadableHtml.Html, loadableHtml.HtmlTextEncoding, true, "text/html");
                resourceHandlerFactory.RegisterHandler(loadableHtml.Url.ToString(), resourceHandler);
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static string GetHtmlInUTF8(this ILoadableHtml loadableHtml)
        {
            if (loadableHtml.Html == null || loadableHtml.HtmlTextEncoding == Encoding.UTF8)
            {
                return loadableHtml.Html;
            }

            var htmlBytes = loadableHtml.HtmlTextEncoding.GetBytes(loadableHtml.Html);
            var convertedBytes = Encoding.Convert(loadableHtml.HtmlTextEncoding, Encoding.UTF8, htmlBytes);

            return Encoding.UTF8.GetString(convertedBytes);
        }

        public static bool RegisterJavascriptObjectWithBrowser(this IJavascriptBindingObject bindingObject, IBrowserControl browser)
        {
            try
            {
                switch (browser.BrowserControlType)
                {
                    case BrowserControlType.Offscreen:
                        RegisterJavascriptWithCefBrowser(bindingObject, ((Offscreen.BrowserControl)browser)._browser);
                        return true;

                    case BrowserControlType.WinForms:
                        RegisterJavascriptWithCefBrowser(bindingObject, ((WinForms.BrowserControl)browser)._browser);
                        return true;

#if WPF
                    case BrowserControlType.Wpf:
                        RegisterJavascriptWithCefBrowser(bindingObject, ((Wpf.BrowserControl)browser)._browser);
                        return true;
#endif
                }
            }
            catch { }

            return false;
        }

        private static void RegisterJavascriptWithCefBrowser(this IJavascriptBindingObject bindingObject, IWebBrowser cefBrowser)
        {
            if (bindingObject.IsAsync)
            {
                cefBrowser.RegisterAsyncJsObject(bindingObject.Name, bindingObject.Object);
            }
            else
            {
                cefBrowser.RegisterJsObject(bindingObject.Name, bindingObject.Object);
            }
        }
    }
}
