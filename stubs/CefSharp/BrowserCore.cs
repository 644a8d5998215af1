// Stand-in for CefSharp: the browser behind the three ChromiumWebBrowser controls, in place of
// Chromium. A load asks RequestHandler.OnBeforeBrowse, takes the document from the
// ResourceHandlerFactory or over http/https with System.Net.Http, then runs the page (Page).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CefSharp
{
    /// <summary>
    /// A stand-in control: gives the extension methods its browser.
    /// </summary>
    internal interface IBrowserHost
    {
        BrowserCore Core { get; }
    }

    internal sealed class BrowserCore
    {
        private readonly IWebBrowser _owner;
        private readonly List<string> _history = new List<string>();
        private int _historyIndex = -1;
        private int _generation;
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        private string _initialAddress;
        private volatile Page _page;

        public BrowserCore(IWebBrowser owner, string address)
        {
            _owner = owner;
            _initialAddress = address;
        }

        /// <summary>Objects bound into each new page: name, object and whether it is async.</summary>
        internal Dictionary<string, Tuple<object, bool>> Bindings { get; } = new Dictionary<string, Tuple<object, bool>>();

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public string Address { get; private set; }
        public bool IsLoading { get; private set; }
        public bool IsInitialized { get; private set; }
        public bool CanExecuteJavascript { get { return _page != null; } }
        public bool CanGoBack { get { return _historyIndex > 0; } }
        public bool CanGoForward { get { return _historyIndex < _history.Count - 1; } }
        public string Text { get { return _page?.Text ?? string.Empty; } }

        /// <summary>
        /// Marks the browser initialized and raises the control's event; then loads the initial
        /// address, unless the event's handlers have started a load of their own.
        /// </summary>
        public void Initialize(Action raiseInitialized)
        {
            if (IsInitialized)
            {
                return;
            }

            IsInitialized = true;
            var generation = _generation;
            raiseInitialized();
            if (generation == _generation && _initialAddress != null)
            {
                Load(_initialAddress);
            }
        }

        public void Register(string name, object objectToBind, bool isAsync)
        {
            Bindings[name] = Tuple.Create(objectToBind, isAsync);
        }

        #region Navigation

        public void Load(string url)
        {
            Start(url, true);
        }

        public bool LoadHtml(string html, string url, Encoding encoding)
        {
            var factory = _owner.ResourceHandlerFactory as DefaultResourceHandlerFactory;
            if (factory == null)
            {
                return false;
            }

            factory.RegisterHandler(url, ResourceHandler.FromString(html, encoding, true, "text/html"));
            Load(url);
            return true;
        }

        public void Back()
        {
            if (CanGoBack)
            {
                Start(_history[--_historyIndex], false);
            }
        }

        public void Forward()
        {
            if (CanGoForward)
            {
                Start(_history[++_historyIndex], false);
            }
        }

        public void Reload()
        {
            if (Address != null)
            {
                Start(Address, false);
            }
        }

        public void Stop()
        {
            Interlocked.Increment(ref _generation);
            _cancellation.Cancel();
            if (IsLoading)
            {
                SetLoading(false);
            }
        }

        /// <summary>Chromium has no printer here: writes the address and the page's text to standard output.</summary>
        public void Print()
        {
            Console.WriteLine(Address);
            Console.WriteLine(Text);
        }

        private void Start(string url, bool addToHistory)
        {
            if (!IsInitialized)
            {
                _initialAddress = url;
                return;
            }

            var generation = Interlocked.Increment(ref _generation);
            var cancellation = new CancellationTokenSource();
            Interlocked.Exchange(ref _cancellation, cancellation).Cancel();
            Task.Run(() => Navigate(url, addToHistory, generation, cancellation.Token));
        }

        private void Navigate(string url, bool addToHistory, int generation, CancellationToken token)
        {
            var request = new Request(url, "GET", new NameValueCollection(), null);
            var requestHandler = _owner.RequestHandler;
            // The browser and frame are passed as null and isRedirect as false, where CefSharp
            // hands OnBeforeBrowse the real browser and frame.
            if ((requestHandler != null && requestHandler.OnBeforeBrowse(_owner, null, null, request, false)) || generation != _generation)
            {
                return;
            }

            Address = url;
            _page = null;
            SetLoading(true);

            var response = Send(request, token);
            if (response == null && !IsHttp(url))
            {
                // Any scheme other than http, https or about, file included, loads an empty page
                // after OnProtocolExecution, whose answer is ignored; Chromium reads file
                // addresses from disk.
                if (Scheme(url) != "about" && requestHandler != null)
                {
                    requestHandler.OnProtocolExecution(_owner, null, url);
                }
                response = new Response();
            }

            if (response != null)
            {
                var page = new Page(this, url, response.Body);
                if (generation != _generation)
                {
                    return;
                }

                _page = page;
                if (addToHistory)
                {
                    _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
                    _history.Add(url);
                    _historyIndex = _history.Count - 1;
                }
            }

            if (generation == _generation)
            {
                SetLoading(false);
            }
        }

        private void SetLoading(bool isLoading)
        {
            IsLoading = isLoading;
            LoadingStateChanged?.Invoke(_owner, new LoadingStateChangedEventArgs(isLoading));
        }

        #endregion

        #region Scripts

        public Task<JavascriptResponse> EvaluateScriptAsync(Func<Page, JavascriptResponse> evaluate)
        {
            return Task.Run(() =>
            {
                var page = _page;
                return page != null
                    ? evaluate(page)
                    : new JavascriptResponse { Success = false, Message = "The browser has no page that can run scripts." };
            });
        }

        public void ExecuteScript(Action<Page> execute)
        {
            var page = _page;
            if (page != null)
            {
                execute(page);
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Answers a request from the ResourceHandlerFactory, else over http/https; null when there
        /// is no answer (another scheme, a network failure, a refused certificate or a stopped load).
        /// </summary>
        internal Response Send(IRequest request, CancellationToken token)
        {
            var handler = _owner.ResourceHandlerFactory?.GetResourceHandler(_owner, null, null, request) as ResourceHandler;
            if (handler != null)
            {
                return Response.From(handler);
            }

            return IsHttp(request.Url) ? SendOverHttp(request, token) : null;
        }

        private Response SendOverHttp(IRequest request, CancellationToken token)
        {
            string acceptedCertificate = null;
            while (true)
            {
                X509Certificate2 refused = null;
                var errors = SslPolicyErrors.None;
                // Each request gets a new handler, so no cookies carry from one request to the
                // next, unlike Chromium, which keeps them for the session.
                var httpHandler = new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (message, certificate, chain, sslErrors) =>
                    {
                        if (sslErrors == SslPolicyErrors.None || certificate.GetCertHashString() == acceptedCertificate)
                        {
                            return true;
                        }
                        refused = new X509Certificate2(certificate);
                        errors = sslErrors;
                        return false;
                    }
                };

                using (var client = new HttpClient(httpHandler))
                {
                    try
                    {
                        return Response.From(client.SendAsync(ToHttpRequest(request), token).GetAwaiter().GetResult());
                    }
                    catch (Exception) when (refused != null && !token.IsCancellationRequested)
                    {
                        if (!AllowCertificate(request.Url, refused, errors, token))
                        {
                            return null;
                        }
                        acceptedCertificate = refused.GetCertHashString();
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>Asks RequestHandler.OnCertificateError, and waits for its callback's answer.</summary>
        private bool AllowCertificate(string url, X509Certificate2 certificate, SslPolicyErrors errors, CancellationToken token)
        {
            var status = (CertStatus)0;
            if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            {
                status |= CertStatus.CommonNameInvalid;
            }
            if ((errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                status |= CertStatus.AuthorityInvalid;
            }
            if ((errors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            {
                status |= CertStatus.Invalid;
            }

            var callback = new RequestCallback();
            var requestHandler = _owner.RequestHandler;
            // The code passed is always CertInvalid, whatever the SSL errors were; Chromium
            // reports a specific code, such as an invalid common name or authority.
            if (requestHandler == null || !requestHandler.OnCertificateError(_owner, null, CefErrorCode.CertInvalid, url, new SslInfo(status, certificate), callback))
            {
                return false;
            }

            try
            {
                callback.Answer.Wait(token);
                return callback.Answer.Result;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        private static HttpRequestMessage ToHttpRequest(IRequest request)
        {
            var message = new HttpRequestMessage(new HttpMethod(request.Method), request.Url);
            if (request.PostData != null)
            {
                message.Content = new ByteArrayContent(request.PostData.Elements.SelectMany(element => element.Bytes).ToArray());
            }
            foreach (string name in request.Headers)
            {
                if (!message.Headers.TryAddWithoutValidation(name, request.Headers[name]))
                {
                    message.Content?.Headers.TryAddWithoutValidation(name, request.Headers[name]);
                }
            }
            return message;
        }

        private static string Scheme(string url)
        {
            return url.Split(':')[0].ToLowerInvariant();
        }

        private static bool IsHttp(string url)
        {
            var scheme = Scheme(url);
            return scheme == "http" || scheme == "https";
        }

        #endregion

        #region Request and response types

        internal sealed class Request : IRequest, IPostData, IPostDataElement
        {
            public Request(string url, string method, NameValueCollection headers, byte[] body)
            {
                Url = url;
                Method = method;
                Headers = headers;
                Bytes = body;
            }

            public string Url { get; private set; }
            public string Method { get; private set; }
            public NameValueCollection Headers { get; private set; }
            public IPostData PostData { get { return Bytes == null ? null : this; } }
            public IList<IPostDataElement> Elements { get { return new IPostDataElement[] { this }; } }
            public byte[] Bytes { get; private set; }
        }

        internal sealed class Response
        {
            public int Status = 200;
            public string StatusText = "OK";
            public string Body = string.Empty;
            public readonly NameValueCollection Headers = new NameValueCollection();

            public static Response From(ResourceHandler handler)
            {
                var response = new Response { Status = handler.StatusCode, StatusText = handler.StatusText };
                response.Headers.Add(handler.Headers);
                if (handler.MimeType != null && response.Headers["Content-Type"] == null)
                {
                    response.Headers["Content-Type"] = handler.MimeType;
                }

                if (handler.Stream != null)
                {
                    lock (handler)
                    {
                        // a registered page is read again at each load
                        if (handler.Stream.CanSeek)
                        {
                            handler.Stream.Position = 0;
                        }
                        response.Body = new StreamReader(handler.Stream, handler.Encoding ?? Encoding.UTF8, true).ReadToEnd();
                        if (handler.AutoDisposeStream)
                        {
                            handler.Stream.Dispose();
                        }
                    }
                }
                return response;
            }

            public static Response From(HttpResponseMessage message)
            {
                var response = new Response { Status = (int)message.StatusCode, StatusText = message.ReasonPhrase };
                foreach (var header in message.Headers)
                {
                    response.Headers.Add(header.Key, string.Join(", ", header.Value));
                }
                if (message.Content != null)
                {
                    foreach (var header in message.Content.Headers)
                    {
                        response.Headers.Add(header.Key, string.Join(", ", header.Value));
                    }
                    response.Body = message.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
                return response;
            }
        }

        private sealed class SslInfo : ISslInfo
        {
            public SslInfo(CertStatus certStatus, X509Certificate2 certificate)
            {
                CertStatus = certStatus;
                X509Certificate = certificate;
            }

            public CertStatus CertStatus { get; private set; }
            public X509Certificate2 X509Certificate { get; private set; }
        }

        private sealed class RequestCallback : IRequestCallback
        {
            private readonly TaskCompletionSource<bool> _answer = new TaskCompletionSource<bool>();

            public Task<bool> Answer { get { return _answer.Task; } }
            public bool IsDisposed { get; private set; }

            public void Continue(bool allow)
            {
                _answer.TrySetResult(allow);
            }

            public void Cancel()
            {
                _answer.TrySetResult(false);
            }

            public void Dispose()
            {
                IsDisposed = true;
                _answer.TrySetResult(false);
            }
        }

        #endregion
    }
}
