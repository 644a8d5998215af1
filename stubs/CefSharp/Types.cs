// Stand-in for CefSharp: the interfaces, enums and event arguments that EmbeddedBrowser uses,
// written from its calls. Chromium is not available here; see BrowserCore for what a load does.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser
    {
        IResourceHandlerFactory ResourceHandlerFactory { get; set; }
        IRequestHandler RequestHandler { get; set; }
        void RegisterJsObject(string name, object objectToBind);
        void RegisterAsyncJsObject(string name, object objectToBind);
    }

    /// <summary>A browser instance; the stand-in has no members for it and passes null.</summary>
    public interface IBrowser { }

    /// <summary>A frame; the stand-in has no members for it and passes null.</summary>
    public interface IFrame { }

    public interface IRequest
    {
        string Url { get; }
        string Method { get; }
        NameValueCollection Headers { get; }
        IPostData PostData { get; }
    }

    public interface IPostData
    {
        IList<IPostDataElement> Elements { get; }
    }

    public interface IPostDataElement
    {
        byte[] Bytes { get; }
    }

    /// <summary>
    /// CefSharp's IRequestHandler has many more members than the three here.
    /// </summary>
    public interface IRequestHandler
    {
        /// <summary>Called before a navigation; true cancels it.</summary>
        bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect);

        /// <summary>Called for an https certificate that failed validation; true means the callback will be answered.</summary>
        bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);

        /// <summary>Called for a url whose scheme the browser has no handler for; true lets the system's handler open it. The stand-in launches nothing.</summary>
        bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url);
    }

    public interface IRequestCallback : IDisposable
    {
        bool IsDisposed { get; }
        void Continue(bool allow);
        void Cancel();
    }

    public interface ISslInfo
    {
        CertStatus CertStatus { get; }
        X509Certificate2 X509Certificate { get; }
    }

    /// <summary>
    /// CefSharp's CefErrorCode has many members; here only CertInvalid exists, with the value 0.
    /// </summary>
    public enum CefErrorCode
    {
        CertInvalid,
    }

    [Flags]
    public enum CertStatus
    {
        CommonNameInvalid = 1 << 0,
        DateInvalid = 1 << 1,
        AuthorityInvalid = 1 << 2,
        NoRevocationMechanism = 1 << 3,
        UnableToCheckRevocation = 1 << 4,
        Revoked = 1 << 5,
        Invalid = 1 << 6,
        WeakSignatureAlgorithm = 1 << 7,
        NonUniqueName = 1 << 8,
        WeakKey = 1 << 9,
        PinnedKeyMissing = 1 << 10,
        NameConstraintViolation = 1 << 11,
        ValidityTooLong = 1 << 12,
        RevCheckingEnabled = 1 << 13,
        CTComplianceFailed = 1 << 14,
    }

    public interface IResourceHandler { }

    public interface IResourceHandlerFactory
    {
        IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request);
    }

    public interface IContextMenuHandler
    {
        /// <summary>Called before the context menu is shown; a model left empty shows no menu.</summary>
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
    }

    /// <summary>What was clicked; the stand-in has no members for it and passes null.</summary>
    public interface IContextMenuParams { }

    /// <summary>
    /// CefSharp's IMenuModel offers far more than Clear.
    /// </summary>
    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IJavascriptCallback
    {
        long Id { get; }
        bool IsDisposed { get; }
        bool CanExecute { get; }
        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    /// <summary>
    /// CefSharp's arguments also carry the browser and whether it can go back or forward; here only
    /// IsLoading exists.
    /// </summary>
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; private set; }
    }

    public class IsBrowserInitializedChangedEventArgs : EventArgs
    {
        public IsBrowserInitializedChangedEventArgs(bool isBrowserInitialized)
        {
            IsBrowserInitialized = isBrowserInitialized;
        }

        public bool IsBrowserInitialized { get; private set; }
    }
}
