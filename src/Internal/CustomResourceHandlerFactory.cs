/*
 * Routes browser resource requests whose URL falls under a registered client's base address
 * through that IHttpClient, and turns the reply into a CefSharp ResourceHandler.
 * GetResourceHandler picks a client with GetHttpClientToHandleRequest, HandleRequestWithHttpClient
 * chooses a call by HTTP method and body type and blocks on its result, and the Converters
 * extensions map the request method in and the HttpResponseMessage out. Requests with no matching
 * client, or whose exact URL is registered in the base factory's Handlers, fall through to the
 * base factory. The client set is mutable state that every request reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using CefSharp;
using HttpClients;
using Newtonsoft.Json;

namespace EmbeddedBrowser.Internal
{
    internal static class Converters
    {
        /// <summary>
        /// Maps the request's verb string to the shared HttpMethod instances for the seven standard
        /// verbs, ignoring case, so 'post' yields HttpMethod.Post; any other verb becomes a new
        /// HttpMethod with the upper-cased name, e.g. 'patch' gives 'PATCH'.
        /// </summary>
        internal static HttpMethod GetMethodAsHttpMethod(this IRequest request)
        {
            if (HttpMethod.Get.Method.Equals(request.Method, StringComparison.InvariantCultureIgnoreCase))
                return HttpMethod.Get;
            if (HttpMethod.Post.Method.Equals(request.Method, StringComparison.InvariantCultureIgnoreCase))
                return HttpMethod.Post;
            if (HttpMethod.Put.Method.Equals(request.Method, StringComparison.InvariantCultureIgnoreCase))
                return HttpMethod.Put;
            if (HttpMethod.Delete.Method.Equals(request.Method, StringComparison.InvariantCultureIgnoreCase))
                return HttpMethod.Delete;
            if (HttpMethod.Head.Method.Equals(request.Method, StringComparison.InvariantCultureIgnoreCase))
                return HttpMethod.Head;
            if (HttpMethod.Options.Method.Equals(request.Method, StringComparison.InvariantCultureIgnoreCase))
                return HttpMethod.Options;
            if (HttpMethod.Trace.Method.Equals(request.Method, StringComparison.InvariantCultureIgnoreCase))
                return HttpMethod.Trace;

            return new HttpMethod(request.Method.ToUpper());
        }

        /// <summary>
        /// Converts an HttpResponseMessage to a CefSharpResourceHandler.  Note that the response MUST have typically completed.
        /// Be sure that HttpCompletionOption.ResponseHeadersRead is specified on the original call (optional OK).
        /// </summary>
        /// <param name="responseMessage"></param>
        /// <returns></returns>
        internal static ResourceHandler GetCefSharpResourceHandler(this HttpResponseMessage responseMessage)
        {
            // Only the status, the reason phrase and the response-level headers are copied;
            // content headers stay on responseMessage.Content, and only its media type is used, as
            // MimeType below.
            var resourceHandler = new ResourceHandler();
            resourceHandler.StatusCode = (int)responseMessage.StatusCode;
            resourceHandler.StatusText = responseMessage.ReasonPhrase;

            foreach (var headerValuePair in responseMessage.Headers)
            {
                foreach (var value in headerValuePair.Value)
                {
                    resourceHandler.Headers.Add(headerValuePair.Key, value);
                }
            }

            // A body is attached only to 2xx replies that have content; a 404, for example, yields
            // a handler with status and headers but no stream.
            if (responseMessage.IsSuccessStatusCode && responseMessage.Content != null)
            {
                // .Result blocks the calling thread until the content stream is available.
                resourceHandler.Stream = responseMessage.Content.ReadAsStreamAsync().Result;

                if (responseMessage.Content.Headers != null &&
                    responseMessage.Content.Headers.ContentType != null &&
                    !string.IsNullOrEmpty(responseMessage.Content.Headers.ContentType.MediaType))
                {
                    resourceHandler.MimeType = responseMessage.Content.Headers.ContentType.MediaType;
                }

                // Hands ownership of the content stream to the handler so that it is disposed once
                // served.
                resourceHandler.AutoDisposeStream = true;
            }

            return resourceHandler;
        }
    }

    /// <summary>
    /// A custom CefSharp.ResourceHandlerFactory that enables passing of authorization headers to WebAPIs in a web-based application.
    /// </summary>
    internal sealed class CustomResourceHandlerFactory : DefaultResourceHandlerFactory
    {

        /// <summary>
        /// With no clients, every request passes to the base factory until AddHttpClient is called.
        /// </summary>
        public CustomResourceHandlerFactory() : this(Enumerable.Empty<IHttpClient>()) { }

        public CustomResourceHandlerFactory(IHttpClient apiAuthHandler)
            : this(new IHttpClient[] { apiAuthHandler })
        {
        }

        /// <summary>
        /// Clients consulted on each request; the constructor skips null entries, and the HashSet
        /// ignores a second add of a client it already holds.
        /// </summary>
        private HashSet<IHttpClient> _httpClients = new HashSet<IHttpClient>();

        public CustomResourceHandlerFactory(IEnumerable<IHttpClient> apiAuthHandlers)
            : base(null)
        {
            if (apiAuthHandlers != null)
            {
                foreach (var apiHandler in apiAuthHandlers)
                {
                    if (apiHandler != null)
                    {
                        this._httpClients.Add(apiHandler);
                    }
                }
            }

            // Register a handler under an unreachable URI so that at least one handler is registered
            var dummyHandler = new ResourceHandler();
            // The key is a string URL in the base Handlers dictionary, the same dictionary
            // GetHttpClientToHandleRequest checks so that directly registered URLs bypass the
            // clients.
            base.RegisterHandler(_dummyHandlerUri, dummyHandler);

        }

        private const string _dummyHandlerUri = "BradaNex://CustomResourceHandlerFactoryDummyHandlerUri/";

        /// <summary>
        /// Returns false when the set already contains this client.
        /// </summary>
        public bool AddHttpClient(IHttpClient httpClient)
        {
            return _httpClients.Add(httpClient);
        }

        /// <summary>
        /// Removes every client whose BaseAddress equals baseUri and returns how many were removed,
        /// 0 when none match.
        /// </summary>
        public int RemoveHttpClient(Uri baseUri)
        {
            return _httpClients.RemoveWhere(c => c.BaseAddress == baseUri);
        }

        public void RemoveAllHttpClients()
        {
            _httpClients.Clear();
        }

        /// <summary>
        /// Gets the set of registered URIs.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<Uri> GetRegisteredAddresses()
        {
            // Distinct collapses clients that share a base address into one entry; the result is a
            // snapshot list, not a live view.
            return _httpClients.Select(hc => hc.BaseAddress).Distinct().ToList();
        }

        /// <summary>
        /// Returns null, meaning the base factory decides, when there are no clients, when the
        /// exact URL string is a key in Handlers, or when the URL is not absolute; otherwise
        /// returns the first client whose BaseAddress is a base of the URL, and with several
        /// matches the HashSet enumeration order decides which one.
        /// </summary>
        private IHttpClient GetHttpClientToHandleRequest(IEnumerable<IHttpClient> httpClients, IRequest request)
        {
            if(httpClients.Count() == 0)
                return null;

            // Bypass HttpClients if the url is explicitly registered elsewhere
            if (Handlers.ContainsKey(request.Url))
                return null;

            if (!Uri.TryCreate(request.Url, UriKind.Absolute, out var requestUrl))
            {
                return null;
            }

            // IsBaseOf matches by path prefix: a base ending in '/api/' matches '/api/items' on
            // the same scheme and host, but not '/apis'.
            return httpClients.FirstOrDefault(hc => hc.BaseAddress.IsBaseOf(requestUrl));
        }

        /// <summary>
        /// Creates a new IResourceHandler instance for the specified browser and request.
        /// </summary>
        /// <param name="browserControl">The ChromiumWebBrowser instance</param>
        /// <param name="browser">An instance of IBrowser</param>
        /// <param name="frame">An instance of IFrame</param>
        /// <param name="request">An instance of IRequest</param>
        /// <returns>Return null for no handling</returns>
        public override IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
        {
            var httpClient = GetHttpClientToHandleRequest(_httpClients, request);
            if (httpClient == null)
                return base.GetResourceHandler(browserControl, browser, frame, request);

            // An exception thrown while proxying ends in a null return, so the request gets no
            // handler rather than falling back to the base factory.
            try
            {
                return HandleRequestWithHttpClient(request, httpClient);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Sends the browser request through httpClient synchronously, blocking on each task's
        /// Result, then converts the reply with GetCefSharpResourceHandler.
        /// </summary>
        private IResourceHandler HandleRequestWithHttpClient(IRequest request, IHttpClient httpClient)
        {
            HttpMethod method = request.GetMethodAsHttpMethod();
            HttpResponseMessage response;

            // DELETE first goes through DeleteAsync; only when that reply has a non-success status
            // is it sent again through SendAsync with an empty anonymous object as payload.
            if (method == HttpMethod.Delete)
            {
                // Try to do a simple delete
                response = httpClient.DeleteAsync(request.Url).Result;
                if (!response.IsSuccessStatusCode)
                {
                    response = httpClient.SendAsync(HttpMethod.Delete, request.Url, new { }).Result;
                }
            }
            else if (method == HttpMethod.Get || method == HttpMethod.Head)
            {
                // HEAD takes the same GetAsync path as GET.
                response = httpClient.GetAsync(request.Url).Result;
            }
            else
            {
                // Has the request posted any data?
                if (request.PostData != null)
                {
                    // Starts empty so the StartsWith check below still works when the request has
                    // no Content-Type header; that case goes to the binary branch with no content
                    // type.
                    string contentType = string.Empty;
                    // Header names are matched case-insensitively by lower-casing each key.
                    foreach (var headerKey in request.Headers.AllKeys)
                    {
                        if (headerKey.ToLowerInvariant().Equals("content-type"))
                        {
                            contentType = request.Headers.Get(headerKey);
                            break;
                        }
                    }
                    // A prefix match also accepts parameters, e.g. 'application/json;
                    // charset=utf-8'.
                    if (contentType.ToLower().StartsWith("application/json"))
                    {
                        // Only the first post-data element is read, decoded as UTF-8 and parsed by
                        // Json.NET into an untyped object before it is passed to SendAsync.
                        var firstPostData = request.PostData.Elements[0].Bytes;
                        object data = Newtonsoft.Json.JsonConvert.DeserializeObject(System.Text.Encoding.UTF8.GetString(firstPostData));
                        response = httpClient.SendAsync(method, request.Url, data).Result;
                    }
                    else
                    {
                        // All post-data elements are joined in order into one byte array, so a
                        // body split over several elements arrives whole.
                        var byteList = new List<byte>();
                        foreach (var postData in request.PostData.Elements)
                        {
                            byteList.AddRange(postData.Bytes);
                        }
                        ByteArrayContent postBinaryContent = new ByteArrayContent(byteList.ToArray());

                        // If parsing fails, mediaType is null and the content is sent without a
                        // Content-Type header.
                        MediaTypeHeaderValue.TryParse(contentType, out var mediaType);
                        postBinaryContent.Headers.ContentType = mediaType;

                        response = httpClient.SendAsync(method, request.Url, postBinaryContent).Result;
                    }
                }
                else
                {
                    // Non-GET requests with no body, such as a POST without data, are sent with an
                    // empty anonymous object as payload.
                    response = httpClient.SendAsync(method, request.Url, new { }).Result;
                }
            }

            return response.GetCefSharpResourceHandler();
        }
    }
}
