// Stand-in for CefSharp.Wpf's ChromiumWebBrowser: a control that initializes when loaded, keeps
// its Address dependency property in step with its loads, and shows the loaded page's text.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CefSharp.Wpf
{
    /// <summary>
    /// Imitates the WPF browser control: the core starts on Loaded, each loading-state change
    /// copies the core's address and text back on the dispatcher, and setting Address loads it when
    /// it differs from the core's.
    /// </summary>
    public class ChromiumWebBrowser : ContentControl, IWebBrowser, IBrowserHost
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            "Address", typeof(string), typeof(ChromiumWebBrowser),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAddressChanged));

        public static readonly DependencyProperty IsBrowserInitializedProperty = DependencyProperty.Register(
            "IsBrowserInitialized", typeof(bool), typeof(ChromiumWebBrowser),
            new PropertyMetadata(false, (d, e) => ((ChromiumWebBrowser)d).IsBrowserInitializedChanged?.Invoke(d, e)));

        private readonly BrowserCore _core;

        public ChromiumWebBrowser()
        {
            _core = new BrowserCore(this, null);
            _core.LoadingStateChanged += (sender, e) => Dispatcher.BeginInvoke((Action)(() =>
            {
                Address = _core.Address;
                Content = _core.Text;
            }));
            Loaded += (sender, e) => _core.Initialize(() => SetValue(IsBrowserInitializedProperty, true));
            BackCommand = new Command(this.Back);
            ForwardCommand = new Command(this.Forward);
            StopCommand = new Command(this.Stop);
            ReloadCommand = new Command(() => this.Reload(false));
            PrintCommand = new Command(this.Print);
        }

        BrowserCore IBrowserHost.Core { get { return _core; } }

        public IResourceHandlerFactory ResourceHandlerFactory { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public bool IsLoading { get { return _core.IsLoading; } }
        public bool IsBrowserInitialized { get { return _core.IsInitialized; } }
        public bool CanExecuteJavascriptInMainFrame { get { return _core.CanExecuteJavascript; } }
        public bool CanGoBack { get { return _core.CanGoBack; } }
        public bool CanGoForward { get { return _core.CanGoForward; } }
        public ICommand BackCommand { get; private set; }
        public ICommand ForwardCommand { get; private set; }
        public ICommand StopCommand { get; private set; }
        public ICommand ReloadCommand { get; private set; }
        public ICommand PrintCommand { get; private set; }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged
        {
            add { _core.LoadingStateChanged += value; }
            remove { _core.LoadingStateChanged -= value; }
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            _core.Register(name, objectToBind, false);
        }

        public void RegisterAsyncJsObject(string name, object objectToBind)
        {
            _core.Register(name, objectToBind, true);
        }

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (ChromiumWebBrowser)d;
            var address = (string)e.NewValue;
            if (address != null && address != browser._core.Address)
            {
                browser._core.Load(address);
            }
        }

        private sealed class Command : ICommand
        {
            private readonly Action _execute;

            public Command(Action execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            /// <summary>
            /// Always true here and CanExecuteChanged never fires, unlike CefSharp, whose commands
            /// follow CanGoBack and similar state.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _execute();
            }
        }
    }
}
