/*
 * Pairs a named object with a flag for asynchronous binding.
 */
namespace EmbeddedBrowser.Interfaces {

    public interface IJavascriptBindingObject {
        string Name { get; }
        object Object { get; }
        bool IsAsync { get; }
    }
}
