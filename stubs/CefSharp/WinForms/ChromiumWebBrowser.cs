// Stand-in for CefSharp.WinForms' ChromiumWebBrowser: a control that initializes when its window
// handle is created, shows the loaded page's text, and on right-click asks the MenuHandler before
// showing its own small menu.
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    /// <summary>
    /// Imitates the WinForms browser control: a core object starts when the window handle exists,
    /// the page text is painted as the control's text, and right-click builds a four-item menu that
    /// is handed to MenuHandler.
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser, IBrowserHost
    {
        private readonly BrowserCore _core;

        public ChromiumWebBrowser(string address)
        {
            _core = new BrowserCore(this, address);
            _core.LoadingStateChanged += (sender, e) =>
            {
                if (IsHandleCreated)
                {
                    BeginInvoke((Action)(() => Text = _core.Text));
                }
            };
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Opening += (sender, e) =>
            {
                var items = ContextMenuStrip.Items;
                items.Clear();
                items.Add("Back", null, (s, a) => this.Back());
                items.Add("Forward", null, (s, a) => this.Forward());
                items.Add("Reload", null, (s, a) => this.Reload(false));
                items.Add("Print", null, (s, a) => this.Print());
                // The stub passes null for the browser, frame and parameters, unlike CefSharp,
                // which hands the handler real objects for the clicked frame.
                MenuHandler?.OnBeforeContextMenu(this, null, null, null, new MenuModel(items));
                e.Cancel = items.Count == 0;
            };
        }

        BrowserCore IBrowserHost.Core { get { return _core; } }

        public IResourceHandlerFactory ResourceHandlerFactory { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public string Address { get { return _core.Address; } }
        public bool IsLoading { get { return _core.IsLoading; } }
        public bool IsBrowserInitialized { get { return _core.IsInitialized; } }
        public bool CanExecuteJavascriptInMainFrame { get { return _core.CanExecuteJavascript; } }
        public bool CanGoBack { get { return _core.CanGoBack; } }
        public bool CanGoForward { get { return _core.CanGoForward; } }

        public event EventHandler<IsBrowserInitializedChangedEventArgs> IsBrowserInitializedChanged;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged
        {
            add { _core.LoadingStateChanged += value; }
            remove { _core.LoadingStateChanged -= value; }
        }

        public void Load(string url)
        {
            _core.Load(url);
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            _core.Register(name, objectToBind, false);
        }

        public void RegisterAsyncJsObject(string name, object objectToBind)
        {
            _core.Register(name, objectToBind, true);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _core.Initialize(() => IsBrowserInitializedChanged?.Invoke(this, new IsBrowserInitializedChangedEventArgs(true)));
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }

        private sealed class MenuModel : IMenuModel
        {
            private readonly ToolStripItemCollection _items;

            public MenuModel(ToolStripItemCollection items)
            {
                _items = items;
            }

            public bool Clear()
            {
                _items.Clear();
                return true;
            }
        }
    }
}
