using EmbeddedBrowser.Interfaces;
using System;
using System.Threading.Tasks;

namespace EmbeddedBrowser.Classes
{
    /// <summary>
    /// Adapter from CefSharp's callback to this library's IJavascriptCallback; every member
    /// forwards to the wrapped object.
    /// </summary>
    public sealed class JavascriptCallback : IJavascriptCallback
    {
        private CefSharp.IJavascriptCallback _callback;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="callback">A callback object passed from the browser to an API bound javascript method. 
        /// This parameter may be specified without a type- it will be checked and converted into an object of type JavaScriptCallback object.
        /// This parameter must be strongly typed as suggested above to explicitly comply with CefSharp requirements.</param>
        public JavascriptCallback(object callback)
        {
            // Uses as rather than a cast, so a wrong type or null ends in an ArgumentException
            // naming the parameter.
            _callback = callback as CefSharp.IJavascriptCallback;
            if (_callback == null)
            {
                throw new ArgumentException("Callback object cannot be converted into a JavascriptCallback object.", nameof(callback));
            }
        }

        public long Id { get { return _callback.Id; } }

        public bool IsDisposed { get { return _callback.IsDisposed; } }

        public bool CanExecute { get { return _callback.CanExecute; } }

        public async Task<IJavascriptResponse> ExecuteAsync(params object[] parameters)
        {
            var response = await _callback.ExecuteAsync(parameters);
            // Copies the three fields into a JavascriptResponse, so callers receive no CefSharp
            // type.
            return (new JavascriptResponse(response.Success, response.Message, response.Result));
        }
    }
}
