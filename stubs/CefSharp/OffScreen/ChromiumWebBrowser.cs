// Stand-in for CefSharp.OffScreen's ChromiumWebBrowser: a browser with no window. It initializes
// shortly after construction on a worker thread, then loads its address (see BrowserCore).
using System;
using System.Threading.Tasks;

namespace CefSharp.OffScreen
{
    public class ChromiumWebBrowser : IWebBrowser, IBrowserHost, IDisposable
    {
        private readonly BrowserCore _core;
        private volatile bool _disposed;

        public ChromiumWebBrowser(string address)
        {
            _core = new BrowserCore(this, address);
            // In this stub initialization follows a fixed 100 ms delay; in CefSharp it follows
            // Chromium creating the browser.
            Task.Delay(100).ContinueWith(t =>
            {
                if (!_disposed)
                {
                    _core.Initialize(() => BrowserInitialized?.Invoke(this, EventArgs.Empty));
                }
            });
        }

        BrowserCore IBrowserHost.Core { get { return _core; } }

        public IResourceHandlerFactory ResourceHandlerFactory { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public string Address { get { return _core.Address; } }
        public bool IsLoading { get { return _core.IsLoading; } }
        public bool IsBrowserInitialized { get { return _core.IsInitialized; } }
        public bool CanExecuteJavascriptInMainFrame { get { return _core.CanExecuteJavascript; } }
        public bool CanGoBack { get { return _core.CanGoBack; } }
        public bool CanGoForward { get { return _core.CanGoForward; } }

        public event EventHandler BrowserInitialized;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged
        {
            add { _core.LoadingStateChanged += value; }
            remove { _core.LoadingStateChanged -= value; }
        }

        public void Load(string url)
        {
            _core.Load(url);
        }

        /// <summary>Closes the browser: it initializes no more, and a load in flight ends.</summary>
        public void Dispose()
        {
            _disposed = true;
            _core.Stop();
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            _core.Register(name, objectToBind, false);
        }

        public void RegisterAsyncJsObject(string name, object objectToBind)
        {
            _core.Register(name, objectToBind, true);
        }
    }
}
