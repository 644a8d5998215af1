namespace EmbeddedBrowser.FromCefSharp.Handler
{
    using CefSharp;

    /// <summary>
    /// The plain request handler: lets every navigation go on, takes no certificate decision and
    /// launches nothing. Derive from it to change one of these answers.
    /// </summary>
    internal class DefaultRequestHandler : IRequestHandler
    {
        #region Methods

        /// <summary>
        /// Called before browser navigation.
        /// </summary>
        /// <returns>True cancels the navigation; false lets it go on.</returns>
        public virtual bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            // Never cancels, so every navigation and redirect proceeds unless a subclass overrides
            // this.
            return false;
        }

        /// <summary>
        /// Called when the certificate of an https page is invalid.
        /// </summary>
        /// <returns>True when the callback will be answered; false cancels the request.</returns>
        public virtual bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // Returns false without touching callback, so a request with an invalid certificate
            // fails.
            return false;
        }

        /// <summary>
        /// Called for a url whose scheme the browser has no handler for.
        /// </summary>
        /// <returns>True lets the system's handler for the scheme open the url; false launches nothing.</returns>
        public virtual bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url)
        {
            // A url with an unknown scheme is never handed on to the system here.
            return false;
        }

        #endregion Methods
    }
}
