/*
 * Embeds a CefSharp ChromiumWebBrowser in a WPF UserControl and implements IBrowserControl by
 * forwarding to it. The full constructor builds the browser with resource, request and
 * context-menu handlers, falling back to defaults where one is null. It then registers JavaScript
 * binding objects, binds this control's Address two-way to the browser's, wires events, adds the
 * browser as content and starts the first load. Load methods go through ExecuteNowOrOnInitialize,
 * which holds work until the browser reports it is initialized and then runs it on the UI
 * dispatcher. Script methods check CanExecuteJavascript first and report results as
 * JavascriptResponse or bool.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using CefSharp;
using CefSharp.Wpf;

using EmbeddedBrowser.Classes;
using EmbeddedBrowser.Enums;
using EmbeddedBrowser.Interfaces;
using EmbeddedBrowser.Internal;

using WpfCommand = System.Windows.Input.ICommand;
using JavascriptResponse = EmbeddedBrowser.Classes.JavascriptResponse;

namespace EmbeddedBrowser.Wpf
{
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public partial class BrowserControl : UserControl, IBrowserControl, IWpfBrowserControl
    {
        /// <summary>
        /// Internal so Common can cast to this type and reach the browser's resource handler
        /// factory and JavaScript registration.
        /// </summary>
        internal ChromiumWebBrowser _browser;

        /// <summary>
        /// AddOwner reuses ChromiumWebBrowser's Address property identifier for this type. The
        /// binding set up in the constructor keeps the two values in step.
        /// </summary>
        public static DependencyProperty AddressProperty = ChromiumWebBrowser.AddressProperty.AddOwner(typeof(BrowserControl));
        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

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

        internal BrowserControl(string address, ILoadableHtml loadableHtml, IEnumerable<IJavascriptBindingObject> bindingObjects, 
            IResourceHandlerFactory resourceHandlerFactory, IRequestHandler requestHandler, IContextMenuHandler contextMenuHandler)
        {
            // GetResourceHandlerFactoryIfDefault in Common only works with
            // DefaultResourceHandlerFactory. With any other factory, such as the one
            // ApiBrowserControl passes, RegisterHtmlWithBrowser returns false.
            _browser = new ChromiumWebBrowser()
            {
                ResourceHandlerFactory = resourceHandlerFactory ?? new DefaultResourceHandlerFactory(),
                RequestHandler = requestHandler ?? new CustomRequestHandler(),
                MenuHandler = contextMenuHandler ?? new DoNotShowContextMenuHandler()
            };

            //register objects with the ChromiumWebBrowser
            if (bindingObjects != null)
            {
                // Null entries are skipped because the single-object constructors wrap a possibly
                // null argument into an array. Registration happens here, before the browser is
                // added to the control.
                foreach (var bindingObject in bindingObjects)
                {
                    if (bindingObject == null)
                    {
                        continue;
                    }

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

            InitializeComponent();

            // Two-way with PropertyChanged: navigation inside the browser updates this control's
            // Address at once, and setting Address on this control navigates the browser.
            var bindingAddress = new Binding
            {
                Source = this,
                Path = new PropertyPath("Address"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnSourceUpdated = true,
                NotifyOnTargetUpdated = true
            };
            _browser.SetBinding(ChromiumWebBrowser.AddressProperty, bindingAddress);

            _browser.LoadingStateChanged += OnLoadingStateChanged;
            _browser.IsBrowserInitializedChanged += OnBrowserInitializedChanged;

            // Called after InitializeComponent and only adds the browser if no content is set yet.
            AddBrowserToControl();

            // initial load
            if (address != null)
            {
                // An address takes priority: if both an address and loadableHtml are given, the
                // HTML is not loaded.
                _browser.Address = address;
            }
            else if (loadableHtml != null)
            {
                // A placeholder address is set before loading. If loadableHtml has no Url,
                // LoadString falls back to the current Address, which the binding has now set to
                // "dummy:".
                _browser.Address = "dummy:";
                LoadString(loadableHtml);
            }
        }

        private void AddBrowserToControl()
        {
            if(!HasContent)
            {
                AddChild(_browser);
            }
        }

        protected override void AddChild(object value)
        {
            base.AddChild(value);

            Console.WriteLine("");
        }

        #region IBrowserControl Implementation

        public BrowserControlType BrowserControlType
        {
            get { return BrowserControlType.Wpf; }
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

        public void LoadHtml(ILoadableHtml loadableHtml)
        {
            // First tries the browser's own LoadHtml. If that returns false, the HTML is
            // registered with the default resource handler factory for its URL and the browser
            // navigates there. The browser still navigates even if the registration result was
            // false.
            ExecuteNowOrOnInitialize(() =>
            {
                if (!_browser.LoadHtml(loadableHtml.Html, loadableHtml.Url.ToString(), loadableHtml.HtmlTextEncoding))
                {
                    loadableHtml.RegisterHtmlWithBrowser(this);
                    _browser.Address = loadableHtml.Url.ToString();
                }
            });
        }

        public void LoadString(ILoadableHtml loadableHtml)
        {
            // The HTML is converted to UTF-8 first. A null loadableHtml gives null for both
            // values, so the other overload loads an empty page at the current Address.
            LoadString(loadableHtml?.GetHtmlInUTF8(), loadableHtml?.Url?.ToString());
        }

        public void LoadString(string html, string url)
        {
            ExecuteNowOrOnInitialize(() =>
            {
                // Null html becomes an empty page. A null url falls back to the current Address
                // when the action runs, which may be after initialization.
                _browser.LoadString(html ?? string.Empty, url ?? Address);
            });
        }

        public void LoadUrl(string url)
        {
            ExecuteNowOrOnInitialize(() =>
            {
                // Assigning the same value to the Address dependency property does not count as a
                // change in WPF, so an identical URL is reloaded explicitly instead.
                if (Address == url)
                {
                    ReloadPage();
                }
                else
                {
                    _browser.Address = url;
                }
            });
        }

        public bool CanGoBack
        {
            get { return _browser.CanGoBack; }
        }

        public void Back()
        {
            // Guarded, so calling with no back history does nothing.
            if (_browser.CanGoBack)
            {
                _browser.Back();
            }
        }

        public bool CanGoForward
        {
            get { return _browser.CanGoForward; }
        }

        public void Forward()
        {
            if (_browser.CanGoForward)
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

        public System.Windows.Input.ICommand BackCommand
        {
            get { return _browser.BackCommand; }
        }

        public System.Windows.Input.ICommand ForwardCommand
        {
            get { return _browser.ForwardCommand; }
        }

        public System.Windows.Input.ICommand StopCommand
        {
            get { return _browser.StopCommand; }
        }

        public System.Windows.Input.ICommand ReloadCommand
        {
            get { return _browser.ReloadCommand; }
        }

        public System.Windows.Input.ICommand PrintCommand
        {
            get { return _browser.PrintCommand; }
        }

        private WpfCommand _loadHtmlCommand;
        public WpfCommand LoadHtmlCommand
        {
            // Created on first access and cached, so every getter call returns the same command
            // instance.
            get { return _loadHtmlCommand ?? (_loadHtmlCommand = new RelayCommand<ILoadableHtml>(LoadHtml)); }
        }

        private WpfCommand _loadStringCommand;
        public WpfCommand LoadStringCommand
        {
            // The loaded string uses the browser's current address as its URL.
            get { return _loadStringCommand ?? (_loadStringCommand = new RelayCommand<string>(html => LoadString(html, _browser.Address))); }
        }

        private WpfCommand _executeScriptAsyncCommand;
        public WpfCommand ExecuteScriptAsyncCommand
        {
            // The bool that ExecuteScriptAsync returns is awaited but dropped.
            get { return _executeScriptAsyncCommand ?? (_executeScriptAsyncCommand = new RelayCommand<string>(async script => await ExecuteScriptAsync(script))); }
        }

        public async Task<JavascriptResponse> EvaluateScriptAsync(TimeSpan? timeout, string methodName, params object[] args)
        {
            // When JavaScript cannot run in the main frame, a failed response is returned without
            // calling the browser.
            if (!CanExecuteJavascript)
            {
                return new JavascriptResponse(false, "Unable to execute Javascript in the browser.", null);
            }

            var response = await _browser.EvaluateScriptAsync(timeout, methodName, args);

            // CefSharp's response is copied into the library's own JavascriptResponse, so callers
            // do not depend on CefSharp types.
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

        public async Task<bool> ExecuteScriptAsync(string methodName, params object[] args)
        {
            if (!CanExecuteJavascript)
            {
                return false;
            }

            try
            {
                // CefSharp's ExecuteScriptAsync returns no script result. True only means the call
                // returned without throwing on the thread pool, not that the script succeeded.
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

        public event EventHandler PageLoadStart;
        public event EventHandler PageLoadEnd;
        public event EventHandler BrowserInitialized;

        #endregion

        #region Event Handlers

        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // The browser's loading-state change is split into two events, and the CefSharp args
            // are passed through as the EventArgs.
            if (e.IsLoading)
            {
                PageLoadStart?.Invoke(this, e);
            }
            else
            {
                PageLoadEnd?.Invoke(this, e);
            }
        }

        private void OnBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The changed event fires on every change of the flag, so BrowserInitialized is raised
            // only when it becomes true.
            if (_browser.IsBrowserInitialized)
            {
                BrowserInitialized?.Invoke(this, new EventArgs());
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// If the browser is already initialized, the action runs at once on the UI thread.
        /// Otherwise each call subscribes its own handler, and calls made before initialization run
        /// in subscription order once it completes.
        /// </summary>
        protected void ExecuteNowOrOnInitialize(Action oneTimeAction)
        {
            if (_browser.IsBrowserInitialized)
            {
                ExecuteActionOnUiThread(oneTimeAction);
                return;
            }

            // Declared as null first so the lambda can refer to itself and unsubscribe.
            DependencyPropertyChangedEventHandler oneTimeOnInitialize = null;
            oneTimeOnInitialize = (s, e) =>
            {
                if (_browser.IsBrowserInitialized)
                {
                    ExecuteActionOnUiThread(oneTimeAction);
                    // Detaching after the first run makes each deferred action run at most once.
                    _browser.IsBrowserInitializedChanged -= oneTimeOnInitialize;
                }
            };
            _browser.IsBrowserInitializedChanged += oneTimeOnInitialize;
        }

        private void ExecuteActionOnUiThread(Action action)
        {
            // On the dispatcher thread the action runs synchronously. From another thread it is
            // queued with BeginInvoke, and it is dropped without notice if the dispatcher is
            // shutting down.
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                if (!Dispatcher.HasShutdownStarted)
                {
                    Dispatcher.BeginInvoke(action);
                }
            }
        }

        #endregion
    }
}
