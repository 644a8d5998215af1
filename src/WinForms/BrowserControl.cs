/*
 * Wraps a CefSharp ChromiumWebBrowser in a WinForms UserControl and fills it to the control's
 * size. The internal six-argument constructor is the single place setup happens. It picks the
 * start URL, installs the resource, request and context-menu handlers (falling back to defaults),
 * registers JavaScript bindings, hooks events, adds the browser and optionally loads HTML. Loading
 * methods that need an initialized browser pass through ExecuteNowOrOnInitialize, which either
 * runs the action now or defers it to the browser's initialization event. Initialization state
 * also sets CanExecuteJavascript, which gates script evaluation. Loading-state changes are
 * forwarded as PageLoadStart and PageLoadEnd events.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using CefSharp;
using EmbeddedBrowser.Interfaces;
using CefSharp.WinForms;
using System.ComponentModel;
using System;
using System.Security.Permissions;
using System.Threading.Tasks;
using EmbeddedBrowser.Internal;
using EmbeddedBrowser.Enums;
using JavascriptResponse = EmbeddedBrowser.Classes.JavascriptResponse;

namespace EmbeddedBrowser.WinForms
{
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class BrowserControl : 
        UserControl, IBrowserControl
    {
        #region Private/Internal Members
        /// <summary>
        /// Internal so derived controls such as ApiBrowserControl can read its
        /// ResourceHandlerFactory after base construction.
        /// </summary>
        internal ChromiumWebBrowser _browser;

        private IContainer components;
        #endregion

        #region Constructors
        public BrowserControl()
            : this(null, null, null)
        {
        }
        public BrowserControl(string address)
            : this(address, null, null)
        {
        }
        public BrowserControl(ILoadableHtml loadableHtml)
            : this(null, loadableHtml, null)
        {

        }
        public BrowserControl(IJavascriptBindingObject bindingObject)
            : this(null, null, new[] { bindingObject })
        {
        }
        public BrowserControl(string address, IJavascriptBindingObject bindingObject)
            : this(address, null, new[] { bindingObject })
        {
        }
        public BrowserControl(ILoadableHtml loadableHtml, IJavascriptBindingObject bindingObject)
            : this(null, loadableHtml, new[] { bindingObject })
        {

        }
        internal BrowserControl(string address, ILoadableHtml loadableHtml, IEnumerable<IJavascriptBindingObject> bindingObjects)
            : this(address, loadableHtml, bindingObjects, null, null, null)
        {
        }
        /// <summary>
        /// The null handler arguments are replaced with defaults below, so the browser never gets a
        /// null handler from this constructor.
        /// </summary>
        internal BrowserControl(string address, ILoadableHtml loadableHtml, IEnumerable<IJavascriptBindingObject> bindingObjects, IResourceHandlerFactory resourceHandlerFactory, IRequestHandler requestHandler, IContextMenuHandler contextMenuHandler)
        {
            var url = loadableHtml != null ? "dummy:" : address ?? "about:blank";

            _browser = 
                new ChromiumWebBrowser(url) { Dock = DockStyle.Fill };
            _browser.ResourceHandlerFactory = 
                resourceHandlerFactory ?? new DefaultResourceHandlerFactory();
            _browser.RequestHandler = 
                requestHandler ?? new CustomRequestHandler();
            _browser.MenuHandler = 
                contextMenuHandler ?? new DoNotShowContextMenuHandler();

            // Bindings are registered here in the constructor, before the control is added or any
            // load is queued. Null entries are skipped, and IsAsync chooses between the async and
            // sync CefSharp registration.
            if (bindingObjects != null)
            {
                foreach (var binding in bindingObjects)
                {
                    if (binding != null)
                    {
                        if (binding.IsAsync)
                        {
                            _browser.RegisterAsyncJsObject(binding.Name, binding.Object);
                        }
                        else
                        {
                            _browser.RegisterJsObject(binding.Name, binding.Object);
                        }
                    }
                }
            }

            // Subscribed before the browser is added to Controls, so the handlers are attached for
            // every state change raised afterwards.
            _browser.IsBrowserInitializedChanged += OnIsBrowserInitializedChanged;
            _browser.LoadingStateChanged += OnLoadingStateChanged;

            Controls.Add(_browser);

            InitializeComponent();

            // HTML loads only when the content is non-empty. With a non-null loadableHtml but
            // empty Html, the browser stays at "dummy:". The load goes through
            // ExecuteNowOrOnInitialize, so it waits for browser initialization.
            if (!string.IsNullOrEmpty(loadableHtml?.Html))
            {
                LoadString(loadableHtml);
            }
        }
        #endregion
        
        public BrowserControlType BrowserControlType { get { return BrowserControlType.WinForms; } }

        #region Browser Manipulation
        /// <summary>
        /// The setter calls Load immediately and is not deferred, unlike LoadUrl.
        /// </summary>
        public string Address
        {
            get
            {
                return _browser.Address;
            }
            set
            {
                _browser.Load(value);
            }
        }
        public bool BrowserIsLoading
        {
            get
            {
                return _browser.IsLoading;
            }
        }
        public bool BrowserIsInitialized
        {
            get
            {
                return _browser.IsBrowserInitialized;
            }
        }
        /// <summary>
        /// Written only by OnIsBrowserInitializedChanged, so it mirrors the browser's
        /// initialization state.
        /// </summary>
        public bool CanExecuteJavascript { get; private set; }
        /// <summary>
        /// Deferred until initialization. If the browser's LoadHtml returns false, the HTML is
        /// registered through Common and the browser navigates to the loadable's Url.
        /// </summary>
        public void LoadHtml(ILoadableHtml loadableHtml)
        {
            ExecuteNowOrOnInitialize(() =>
            {
                if (!_browser.LoadHtml(loadableHtml.Html, loadableHtml.Url.ToString(), loadableHtml.HtmlTextEncoding))
                {
                    Common.RegisterHtmlWithBrowser(loadableHtml, this);

                    Address = loadableHtml.Url.ToString();
                }
            });
        }
        /// <summary>
        /// Converts the content to a UTF-8 string through Common, then uses the deferred
        /// string-loading overload with the loadable's Url.
        /// </summary>
        public void LoadString(ILoadableHtml loadableHtml)
        {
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
        /// <summary>
        /// Back and Forward do nothing when there is no history in that direction.
        /// </summary>
        public void Back()
        {
            if (CanGoBack) _browser.Back();
        }
        public bool CanGoForward { get { return _browser.CanGoForward; } }
        public void Forward()
        {
            if (CanGoForward) _browser.Forward();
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
        #endregion

        #region Javascript Support
        /// <summary>
        /// Gated by CanExecuteJavascript, not by the main-frame check that ExecuteScriptAsync uses.
        /// Failure returns a JavascriptResponse with Success false rather than throwing. The
        /// CefSharp response is copied field by field into the library's own response type.
        /// </summary>
        public async Task<JavascriptResponse> EvaluateScriptAsync(TimeSpan? timeout, string methodName, params object[] args)
        {
            if (!CanExecuteJavascript)
            {
                return new JavascriptResponse(false, "Unable to execute Javascript in the browser.", null);
            }

            var response = await _browser.EvaluateScriptAsync(timeout, methodName, args);

            return new JavascriptResponse(response.Success, response.Message, response.Result);
        }
        public async Task<JavascriptResponse> EvaluateScriptAsync(TimeSpan? timeout, string script)
        {
            if (!CanExecuteJavascript)
            {
                return new JavascriptResponse(false, "Unable to execute Javascript in the browser.", null);
            }

            var response = await _browser.EvaluateScriptAsync(script, timeout);

            return new JavascriptResponse(response.Success, response.Message, response.Result);
        }
        /// <summary>
        /// Returns false when the main frame cannot run script. A true result means only that the
        /// CefSharp call was dispatched on a thread-pool task without throwing, not that the script
        /// ran or succeeded. Any exception from that dispatch becomes false.
        /// </summary>
        public async Task<bool> ExecuteScriptAsync(string methodName, params object[] args)
        {
            if (!_browser.CanExecuteJavascriptInMainFrame)
            {
                return false;
            }

            try
            {
                await Task.Run(() =>
                {
                    _browser.ExecuteScriptAsync(methodName, args);
                });
                return true;
            }
            catch
            {
                return false;
            }
        }
        public async Task<bool> ExecuteScriptAsync(string script)
        {
            if (!_browser.CanExecuteJavascriptInMainFrame)
            {
                return false;
            }

            try
            {
                await Task.Run(() =>
                {
                    _browser.ExecuteScriptAsync(script);
                });
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Page Load Events
        public event EventHandler PageLoadStart;
        public event EventHandler PageLoadEnd;

        /// <summary>
        /// Passes the CefSharp event arguments through as the EventArgs of both events, with this
        /// control as the sender.
        /// </summary>
        void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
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
        #endregion

        #region Browser Initialization Events / Helpers
        public event EventHandler BrowserInitialized;

        /// <summary>
        /// CanExecuteJavascript follows the event value. BrowserInitialized is raised only when the
        /// browser now reports itself initialized, not when it becomes uninitialized.
        /// </summary>
        void OnIsBrowserInitializedChanged(object sender, IsBrowserInitializedChangedEventArgs e)
        {
            CanExecuteJavascript = e.IsBrowserInitialized;

            if (BrowserIsInitialized)
            {
                BrowserInitialized?.Invoke(this, e);
            }
        }
        /// <summary>
        /// Runs the action synchronously if the browser is already initialized. Otherwise it
        /// attaches a handler that runs the action on the next IsBrowserInitializedChanged event,
        /// whatever that event's value is, and then detaches itself so it runs once. The variable
        /// is assigned null first so the lambda can refer to itself when unsubscribing. Several
        /// pending actions each get their own handler and run in subscription order.
        /// </summary>
        protected void ExecuteNowOrOnInitialize(Action oneTimeAction)
        {
            if (BrowserIsInitialized)
            {
                oneTimeAction();
            }
            else
            {
                //"Wire up" the event handler to be executed one time after the browser is initialized.
                EventHandler<IsBrowserInitializedChangedEventArgs> oneTimeOnInitialize = null;
                oneTimeOnInitialize = (s, e) =>
                {
                    oneTimeAction();
                    _browser.IsBrowserInitializedChanged -= oneTimeOnInitialize;
                };

                _browser.IsBrowserInitializedChanged += oneTimeOnInitialize;
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The browser is a child in Controls,
            // and base.Dispose disposes child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // BrowserControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Margin = new Padding(0);
            Name = "BrowserControl";
            Size = new System.Drawing.Size(0, 0);
            ResumeLayout(false);
        }

        #endregion
    }
}
