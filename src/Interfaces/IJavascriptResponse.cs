/*
 * Carries a call's outcome as a Success flag, Result and Message.
 */
namespace EmbeddedBrowser.Interfaces {
    public interface IJavascriptResponse {
        string Message { get; }
        object Result { get; }
        bool Success { get; }
    }
}
