/*
 * Wraps a CefSharp offscreen ChromiumWebBrowser behind IBrowserControl so pages can be loaded,
 * navigated and scripted without a window. Every public constructor reaches the five-argument one,
 * which creates the browser with its request handler and resource factory, registers binding
 * objects and subscribes to loading changes. Loads go through ExecuteNowOrOnInitialize, which runs
 * them at once or defers them to the first initialization, so callers can load right after
 * construction. Loading changes become PageLoadStart and PageLoadEnd, and script calls are refused
 * early when the main frame cannot run JavaScript.
 */
namespace EmbeddedBrowser.Offscreen
{
    using global::EmbeddedBrowser.Classes;
    using global::EmbeddedBrowser.Enums;
    using global::EmbeddedBrowser.FromCefSharp.Handler;
    using global::EmbeddedBrowser.Interfaces;
    using global::EmbeddedBrowser.Internal;
    using global::CefSharp;
    using global::CefSharp.OffScreen;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using JavascriptResponse = global::EmbeddedBrowser.Classes.JavascriptResponse;

    /// <summary>
    /// Browser that renders content to a Bitmap - no UI of its own.
    /// </summary>
    public class BrowserControl : IBrowserControl, IDisposable
    {
        #region Constructors

        public BrowserControl()
            : this(null, null, null) { }
        public BrowserControl(string address)
            : this(address, null, null) { }
        public BrowserControl(ILoadableHtml loadableHtml)
            : this(null, loadableHtml, null) { }
        public BrowserControl(string address, IJavascriptBindingObject bindingObject)
            : this(address, null, new IJavascriptBindingObject[] { bindingObject }) { }
        public BrowserControl(ILoadableHtml loadableHtml, IJavascriptBindingObject bindingObject)
            : this(null, loadableHtml, new IJavascriptBindingObject[] { bindingObject }) { }

        // actual constructor
        internal BrowserControl(
            string address,
            ILoadableHtml loadableHtml,
            IEnumerable<IJavascriptBindingObject> bindingObjects)
                : this(address, loadableHtml, bindingObjects, null, null) { }

        // constructor for testing
        internal BrowserControl(
            string address,
            ILoadableHtml loadableHtml,
            IEnumerable<IJavascriptBindingObject> bindingObjects,
            IResourceHandlerFactory resourceHandlerFactory,
            IRequestHandler requestHandler)
        {
            // With loadable HTML the browser starts on "dummy:", a scheme that
            // CustomRequestHandler passes to its base handler, and the HTML is loaded at the end
            // of the constructor. Otherwise it opens the address, or about:blank when the address
            // is null.
            var browser = new ChromiumWebBrowser(loadableHtml != null ? "dummy:" : (address ?? "about:blank"));
            browser.ResourceHandlerFactory = resourceHandlerFactory ?? new DefaultResourceHandlerFactory();
            browser.RequestHandler = requestHandler ?? new CustomRequestHandler();
            _browser = browser;

            // Bindings are registered before the constructor starts any load; null entries are
            // skipped, and IsAsync selects async registration.
            if (bindingObjects != null)
            {
                foreach (var bindingObject in bindingObjects)
                {
                    if (bindingObject != null)
                    {
                        if (bindingObject.IsAsync)
                        {
                            _browser.RegisterAsyncJsObject(bindingObject.Name, bindingObject.Object);
                        }
                        else
                        {
                            _browser.RegisterJsObject(bindingObject.Name, bindingObject.Object);
                        }
                    }
                }
            }

            _browser.LoadingStateChanged += OnLoadingStateChanged;

            // Null or empty Html leaves the browser on "dummy:". LoadString waits for
            // initialization if the browser is not ready yet.
            if (loadableHtml != null && !string.IsNullOrEmpty(loadableHtml.Html))
            {
                LoadString(loadableHtml);
            }
        }

        #endregion Constructors

        #region Properties

        internal ChromiumWebBrowser _browser;

        public BrowserControlType BrowserControlType
        {
            get { return BrowserControlType.Offscreen; }
        }

        /// <summary>
        /// Assigning starts a load right away, without the initialization wait that LoadUrl uses.
        /// </summary>
        public string Address
        {
            get { return _browser.Address; }
            set { _browser.Load(value); }
        }

        public bool BrowserIsLoading
        {
            get { return _browser.IsLoading; }
        }

        public bool BrowserIsInitialized
        {
            get { return _browser.IsBrowserInitialized; }
        }

        public bool CanExecuteJavascript
        {
            get { return _browser.CanExecuteJavascriptInMainFrame; }
        }

        #endregion Properties

        #region Methods

        public void LoadHtml(ILoadableHtml loadableHtml)
        {
            ExecuteNowOrOnInitialize(() =>
            {
                // On a false result the HTML is registered through Common, and the browser is sent
                // to the same URL so that it loads by address instead.
                if (!_browser.LoadHtml(loadableHtml.Html, loadableHtml.Url.ToString(), loadableHtml.HtmlTextEncoding))
                {
                    // dummy page didn't work, so instead of always requiring it we'll try it second
                    Common.RegisterHtmlWithBrowser(loadableHtml, this);
                    Address = loadableHtml.Url.ToString();
                }
            });
        }

        public void LoadString(ILoadableHtml loadableHtml)
        {
            // Common converts the content to UTF-8 before it is handed to the browser under the
            // object's URL.
            LoadString(Common.GetHtmlInUTF8(loadableHtml), loadableHtml.Url.ToString());
        }

        public void LoadString(string html, string url)
        {
            ExecuteNowOrOnInitialize(() =>
            {
                _browser.LoadString(html, url);
            });
        }

        public void LoadUrl(string url)
        {
            ExecuteNowOrOnInitialize(() =>
            {
                _browser.Load(url);
            });
        }

        public bool CanGoBack { get { return _browser.CanGoBack; } }

        public void Back()
        {
            if (this.CanGoBack)
            {
                _browser.Back();
            }
        }

        public bool CanGoForward { get { return _browser.CanGoForward; } }

        public void Forward()
        {
            if (this.CanGoForward)
            {
                _browser.Forward();
            }
        }

        public void Stop()
        {
            _browser.Stop();
        }

        public void Print()
        {
            _browser.Print();
        }

        public void ReloadPage(bool ignoreCache = false) 
        {
            _browser.Reload(ignoreCache);
        }

        /// <summary>
        /// Unsubscribing first stops the page-load events from firing while the inner browser is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            _browser.LoadingStateChanged -= OnLoadingStateChanged;
            _browser.Dispose();
        }

        /// <summary>
        /// If JavaScript cannot run in the main frame, a failed response with a fixed message is
        /// returned without calling the browser. Otherwise the CefSharp result's fields are copied
        /// into this library's JavascriptResponse.
        /// </summary>
        public async Task<JavascriptResponse> EvaluateScriptAsync(TimeSpan? timeout, string methodName, params object[] args)
        {
            if (!CanExecuteJavascript)
            {
                return new JavascriptResponse(false, "Unable to execute Javascript in the browser.", null);
            }

            var response = await _browser.EvaluateScriptAsync(timeout, methodName, args);

            return new JavascriptResponse(
                response.Success,
                response.Message,
                response.Result);
        }

        public async Task<JavascriptResponse> EvaluateScriptAsync(TimeSpan? timeout, string script)
        {
            if (!CanExecuteJavascript)
            {
                return new JavascriptResponse(false, "Unable to execute Javascript in the browser.", null);
            }

            var response = await _browser.EvaluateScriptAsync(script, timeout);

            return new JavascriptResponse(
                response.Success,
                response.Message,
                response.Result);
        }

        /// <summary>
        /// True only means the call was dispatched without throwing; the script's own outcome is
        /// not reported, and any exception yields false.
        /// </summary>
        public async Task<bool> ExecuteScriptAsync(string methodName, params object[] args)
        {
            if (!CanExecuteJavascript)
            {
                return false;
            }

            try
            {
                await Task.Run(() => _browser.ExecuteScriptAsync(methodName, args));
                return true;
            }
            catch { }

            return false;
        }

        public async Task<bool> ExecuteScriptAsync(string script)
        {
            if (!CanExecuteJavascript)
            {
                return false;
            }

            try
            {
                await Task.Run(() => _browser.ExecuteScriptAsync(script));
                return true;
            }
            catch { }

            return false;
        }

        #endregion Methods

        #region Events

        public event EventHandler PageLoadStart;
        public event EventHandler PageLoadEnd;
        /// <summary>
        /// Each loading change raises exactly one event, and the CefSharp arguments are passed on
        /// as the EventArgs.
        /// </summary>
        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (e.IsLoading)
            {
                PageLoadStart?.Invoke(this, e);
            }
            else
            {
                PageLoadEnd?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Handlers are attached to the inner browser's event, so that browser raises them, not
        /// this class.
        /// </summary>
        public event EventHandler BrowserInitialized
        {
            add { _browser.BrowserInitialized += value; }
            remove { _browser.BrowserInitialized -= value; }
        }

        #endregion Events

        #region Other Stuff

        protected void ExecuteNowOrOnInitialize(Action oneTimeAction)
        {
            if (_browser.IsBrowserInitialized)
            {
                oneTimeAction();
            }
            else
            {
                var done = 0;
                EventHandler oneTimeOnInitialize = null;
                oneTimeOnInitialize = (s, e) =>
                {
                    _browser.BrowserInitialized -= oneTimeOnInitialize;
                    // Interlocked.Exchange returns the old value, so only the first caller sees 0
                    // and runs the action.
                    if (System.Threading.Interlocked.Exchange(ref done, 1) == 0) oneTimeAction();
                };
                _browser.BrowserInitialized += oneTimeOnInitialize;

                // the browser initializes on its own thread: it may have done so since the check above
                if (_browser.IsBrowserInitialized)
                {
                    // If initialization finished between the first check and the subscription, the
                    // event may have been missed, so the handler is called directly. If the event
                    // fires as well, the flag prevents a second run.
                    oneTimeOnInitialize(this, EventArgs.Empty);
                }
            }
        }

        #endregion Other Stuff
    }
}
