/*
 * Pairs an HTML string with the absolute http or https Url it is loaded under, plus its text
 * encoding, which defaults to UTF-8. The Url setter enforces the address rules, so both
 * constructors throw on a bad Uri, while TryCreate parses a string and turns any failure into
 * false. Registering with a browser and UTF-8 conversion are handed to Common.
 */
using EmbeddedBrowser.Interfaces;
using System;
using System.Text;

namespace EmbeddedBrowser.Classes
{
    public sealed class LoadableHtml : ILoadableHtml
    {
        public LoadableHtml(Uri url, string html)
        {
            Url = url;
            Html = html;
        }

        public LoadableHtml(Uri url, string html, Encoding htmlTextEncoding)
        {
            Url = url;
            Html = html;
            HtmlTextEncoding = htmlTextEncoding;
        }

        public static bool TryCreate(string url, string html, Encoding htmlTextEncoding, out LoadableHtml loadableHtml)
        {
            loadableHtml = null;

            // A relative or unparseable string fails here without throwing; for example
            // "page.html" returns false.
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return (false);
            }

            try
            {
                loadableHtml = new LoadableHtml(uri, html, htmlTextEncoding);
                return (true);
            }
            catch { }

            return (false);
        }

        public static bool TryCreate(string url, string html, out LoadableHtml loadableHtml)
        {
            return TryCreate(url, html, Encoding.UTF8, out loadableHtml);
        }

        private Uri _url;
        public Uri Url
        {
            get
            {
                return _url;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Address must be a valid absolute Uri with http or https scheme.");
                }
                if (!value.IsAbsoluteUri)
                {
                    throw new FormatException("Address must be an absolute uri.");
                }
                if (value.Scheme != Uri.UriSchemeHttp && value.Scheme != Uri.UriSchemeHttps)
                {
                    throw new FormatException("Address must have scheme of http or https.");
                }
                _url = value;
            }
        }

        private string _html;
        public string Html
        {
            get
            {
                return _html;
            }
            set
            {
                _html = value;
            }
        }

        /// <summary>
        /// Stays UTF-8 when the two-argument constructor is used, unless the setter later supplies
        /// another encoding.
        /// </summary>
        private Encoding _htmlTextEncoding = Encoding.UTF8;
        public Encoding HtmlTextEncoding
        {
            get
            {
                return _htmlTextEncoding;
            }
            set
            {
                _htmlTextEncoding = value;
            }
        }

        public bool RegisterWithBrowser(IBrowserControl browser)
        {
            return (Common.RegisterHtmlWithBrowser(this, browser));
        }

        public string GetHtmlInUTF8()
        {
            return (Common.GetHtmlInUTF8(this));
        }
    }
}
