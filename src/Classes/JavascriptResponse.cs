/*
 * Carries the outcome of a javascript call, as built by JavascriptCallback.ExecuteAsync from the
 * browser's response; each value is set once by the constructor.
 */
using EmbeddedBrowser.Interfaces;

namespace EmbeddedBrowser.Classes
{
    public sealed class JavascriptResponse : IJavascriptResponse
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }
        public object Result { get; private set; }

        public JavascriptResponse(bool success, string message, object result)
        {
            Success = success;
            Message = message;
            Result = result;
        }
    }
}
