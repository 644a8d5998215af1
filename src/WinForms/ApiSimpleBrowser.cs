/*
 * Opens a WinForms SimpleBrowser form that hosts an ApiBrowserControl instead of a plain
 * BrowserControl. Each constructor builds the control from its own arguments and passes it to the
 * base form's internal constructor, which docks the control to fill the form and adds it.
 */
using EmbeddedBrowser.Interfaces;
using HttpClients;

namespace EmbeddedBrowser.WinForms
{
    public sealed class ApiSimpleBrowser : SimpleBrowser
    {
        #region Set API request client(s)
        /// <summary>
        /// The control starts with a null client sequence, so API clients must be added later
        /// through the form's Browser control.
        /// </summary>
        public ApiSimpleBrowser()
            : base(new ApiBrowserControl())
        {
        }
        /// <summary>
        /// A null router is wrapped into a one-element array by the control's constructor.
        /// </summary>
        public ApiSimpleBrowser(IHttpClient apiRequestRouter)
            : base(new ApiBrowserControl(apiRequestRouter))
        {
        }
        public ApiSimpleBrowser(IHttpClient apiRequestRouter, string address)
            : base(new ApiBrowserControl(apiRequestRouter, address))
        {
        }
        public ApiSimpleBrowser(IHttpClient apiRequestRouter, ILoadableHtml loadableHtml)
            : base(new ApiBrowserControl(apiRequestRouter, loadableHtml))
        {

        }
        public ApiSimpleBrowser(IHttpClient apiRequestRouter, string address, IJavascriptBindingObject bindingObject)
            : base(new ApiBrowserControl(apiRequestRouter, address, bindingObject))
        {
        }
        public ApiSimpleBrowser(IHttpClient apiRequestRouter, ILoadableHtml loadableHtml, IJavascriptBindingObject bindingObject)
            : base(new ApiBrowserControl(apiRequestRouter, loadableHtml, bindingObject))
        {

        }
        #endregion

    }
}
