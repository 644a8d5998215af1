using CefSharp;

namespace EmbeddedBrowser.Internal
{
    /// <summary>
    /// A context menu handler that suppresses the browser's context menu.
    /// </summary>
    internal sealed class DoNotShowContextMenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// Empties the menu's model, so that no menu is shown.
        /// </summary>
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // CefSharp shows no menu when the model is left empty, so right-clicking in the page
            // does nothing.
            model.Clear();
        }
    }
}
