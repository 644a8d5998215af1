using EmbeddedBrowser.Classes;
using EmbeddedBrowser.Enums;
using System;
using System.Threading.Tasks;

namespace EmbeddedBrowser.Interfaces
{
    /// <summary>
    /// Defines an embedded browser control.
    /// </summary>
    public interface IBrowserControl
    {
        /// <summary>
        /// Kind of control in use; default(BrowserControlType) is Unknown, which the enum marks as
        /// unsupported for creating a browser.
        /// </summary>
        BrowserControlType BrowserControlType { get; }

        string Address { get; set; }

        bool BrowserIsLoading { get; }

        bool BrowserIsInitialized { get; }

        /// <summary>
        /// On 'Page Load Start' set to false, and on 'Page Load End' it is set to true.
        /// False otherwise.
        /// </summary>
        bool CanExecuteJavascript { get; }

        /// <summary>
        /// Both LoadString overloads are documented aliases of this method, so a change in loading
        /// behaviour here should hold for them too.
        /// </summary>
        void LoadHtml(ILoadableHtml loadableHtml);

        /// <summary>
        /// (Alias for LoadHtml).
        /// </summary>
        /// <param name="loadableHtml"></param>
        void LoadString(ILoadableHtml loadableHtml);

        /// <summary>
        /// (Alias for LoadHtml).
        /// </summary>
        void LoadString(string html, string url);

        /// <summary>
        /// Takes a plain string, whereas LoadableHtml rejects any Url that is not an absolute http
        /// or https address.
        /// </summary>
        void LoadUrl(string url);

        /// <summary>
        /// Read these before Back or Forward so navigation is attempted only when history allows
        /// it.
        /// </summary>
        bool CanGoBack { get; }

        bool CanGoForward { get; }

        void Back();

        void Forward();

        void Stop();

        void Print();

        /// <summary>
        /// Reload the current page.
        /// </summary>
        /// <param name="ignoreCache">If true this method will ignore cache and initiate a hard reload.</param>
        void ReloadPage(bool ignoreCache);

        /// <summary>
        /// Runs the given javascript as a FUNCTION.
        /// </summary>
        /// <param name="timeout">
        /// Specifies the time allowed for script execution. Evaluation will be aborted by the browser and 
        /// the associated Task will return an error if the timeout specified is exceeded. Values ranging
        /// from 1 second to several minutes should be used, depending on the complexity of script
        /// executed in client code.
        /// </param>
        /// <param name="methodName">Name of the javascript function to call.</param>
        /// <param name="args">Arguments for the javascript REMOTE function.</param>
        Task<JavascriptResponse> EvaluateScriptAsync(TimeSpan? timeout, string methodName, params object[] args);

        /// <summary>
        /// Runs the given INLINE javascript.
        /// </summary>
        /// <param name="timeout">
        /// Specifies the time allowed for script execution. Evaluation will be aborted by the browser and 
        /// the associated Task will return an error if the timeout specified is exceeded. Values ranging
        /// from 1 second to several minutes should be used, depending on the complexity of script
        /// executed in client code.
        /// </param>
        /// <param name="script"></param>
        Task<JavascriptResponse> EvaluateScriptAsync(TimeSpan? timeout, string script);

        /// <summary>
        /// Runs the given javascript as a FUNCTION.
        /// </summary>
        /// <param name="methodName">Name of the javascript function to call.</param>
        /// <param name="args">Arguments for the javascript function.</param>
        Task<bool> ExecuteScriptAsync(string methodName, params object[] args);

        /// <summary>
        /// Runs the given javascript INLINE.
        /// </summary>
        Task<bool> ExecuteScriptAsync(string script);

        /// <summary>
        /// Per CanExecuteJavascript, script calls belong between PageLoadEnd and the next
        /// PageLoadStart; before the first PageLoadEnd it reads false.
        /// </summary>
        event EventHandler PageLoadStart;

        event EventHandler PageLoadEnd;

        event EventHandler BrowserInitialized;
    }
}
