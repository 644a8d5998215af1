// Stand-in for CefSharp's ResourceHandler and DefaultResourceHandlerFactory: a response held in
// memory, and a factory answering registered addresses with them. Written from EmbeddedBrowser's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace CefSharp
{
    public class ResourceHandler : IResourceHandler
    {
        public int StatusCode { get; set; } = 200;
        public string StatusText { get; set; } = "OK";
        public string MimeType { get; set; } = "text/html";
        public NameValueCollection Headers { get; } = new NameValueCollection();
        public Stream Stream { get; set; }
        public bool AutoDisposeStream { get; set; }

        /// <summary>The encoding of a handler made from a string, used to read it back.</summary>
        internal Encoding Encoding { get; private set; }

        public static ResourceHandler FromString(string text, Encoding encoding, bool includePreamble, string mimeType)
        {
            encoding = encoding ?? Encoding.UTF8;
            var bytes = new List<byte>();
            if (includePreamble)
            {
                bytes.AddRange(encoding.GetPreamble());
            }
            bytes.AddRange(encoding.GetBytes(text ?? string.Empty));

            return new ResourceHandler { Stream = new MemoryStream(bytes.ToArray()), MimeType = mimeType, Encoding = encoding };
        }
    }

    public class DefaultResourceHandlerFactory : IResourceHandlerFactory
    {
        public DefaultResourceHandlerFactory(IEqualityComparer<string> comparer = null)
        {
            Handlers = new Dictionary<string, IResourceHandler>(comparer ?? StringComparer.OrdinalIgnoreCase);
        }

        public IDictionary<string, IResourceHandler> Handlers { get; private set; }

        /// <summary>
        /// CefSharp's DefaultResourceHandlerFactory accepts only an absolute url, keyed by its
        /// normalized form, and returns false otherwise. This stub stores the string exactly as
        /// given and always returns true.
        /// </summary>
        public bool RegisterHandler(string url, IResourceHandler handler)
        {
            lock (Handlers)
            {
                Handlers[url] = handler;
            }
            return true;
        }

        public bool UnregisterHandler(string url)
        {
            lock (Handlers)
            {
                return Handlers.Remove(url);
            }
        }

        public virtual IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
        {
            lock (Handlers)
            {
                IResourceHandler handler;
                return Handlers.TryGetValue(request.Url, out handler) ? handler : null;
            }
        }
    }
}
