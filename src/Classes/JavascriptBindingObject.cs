using EmbeddedBrowser.Interfaces;

namespace EmbeddedBrowser.Classes
{
    /// <summary>
    /// Holds a script-visible name, the target object and the async flag, fixed in the constructor;
    /// none of them is checked, so nulls are kept as given.
    /// </summary>
    public sealed class JavascriptBindingObject : IJavascriptBindingObject
    {
        public string Name { get; private set; }
        public object Object { get; private set; }
        public bool IsAsync { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="objectName">The name associated with the object in the javascript context.</param>
        /// <param name="bindingObject">The .Net object to expose in the embedded browser javascript context.</param>
        /// <param name="isAsync">
        /// Indicates whether the object provides asynchronous methods, in which case interprocess communication is used. If isAsync is false, the methods of the object are "synchronous" if the browser used for bindings is headless (ie: running in the same process).
        /// </param>
        public JavascriptBindingObject(string objectName, object bindingObject, bool isAsync = false)
        {
            Name = objectName;
            Object = bindingObject;
            IsAsync = isAsync;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public bool RegisterWithBrowser(IBrowserControl browser)
        {
            // Always returns false; this type cannot attach itself to a browser.
            return (false);
        }
    }
}
