/*
 * Provides a WPF window that hosts a BrowserControl in a grid declared in the window's XAML. Each
 * public constructor creates the control from its arguments and chains to the internal
 * constructor. That constructor stores the control, builds the XAML tree, then adds the control to
 * the grid.
 */
using System.Windows;
using EmbeddedBrowser.Interfaces;
using Microsoft.Win32;

namespace EmbeddedBrowser.Wpf
{
    /// <summary>
    /// Interaction logic for SimpleBrowser.xaml
    /// </summary>
    public partial class SimpleBrowser : Window
    {
        public BrowserControl Browser { get; private set; }

        public SimpleBrowser()
            : this(new BrowserControl())
        {
        }
        public SimpleBrowser(string address)
            : this(new BrowserControl(address))
        {
        }
        public SimpleBrowser(ILoadableHtml loadableHtml)
            : this(new BrowserControl(loadableHtml))
        {
        }
        public SimpleBrowser(IJavascriptBindingObject bindingObject)
            : this(new BrowserControl(bindingObject))
        {
        }
        public SimpleBrowser(string address, IJavascriptBindingObject bindingObject)
            : this(new BrowserControl(address, bindingObject))
        {
        }
        public SimpleBrowser(ILoadableHtml loadableHtml, IJavascriptBindingObject bindingObject)
            : this(new BrowserControl(loadableHtml, bindingObject))
        {
        }
        /// <summary>
        /// The order matters here. InitializeComponent assigns the grid field from the XAML, so
        /// adding the browser before it would find grid still null.
        /// </summary>
        internal SimpleBrowser(BrowserControl browser)
        {
            Browser = browser;

            InitializeComponent();

            grid.Children.Add(Browser);
        }
    }
}
