/*
 * Declares a factory that builds IBrowserControl instances from four settable default properties
 * and eleven CreateBrowserControl overloads. The overloads combine an optional control type, an
 * address string or an ILoadableHtml, and a binding object. Every overload ends with an optional
 * ignoreDefaults flag that defaults to false.
 */
using EmbeddedBrowser.Enums;

namespace EmbeddedBrowser.Interfaces {

    public interface IBrowserControlFactory {
        BrowserControlType DefaultControlType { get; set; }
        string DefaultAddress { get; set; }
        string DefaultHtml { get; set; }
        IJavascriptBindingObject DefaultJavascriptBindingObject { get; set; }
        /// <summary>
        /// Because ignoreDefaults is optional everywhere, CreateBrowserControl(null) does not
        /// compile: null converts equally to the string, ILoadableHtml and binding-object
        /// overloads.
        /// </summary>
        IBrowserControl CreateBrowserControl(bool ignoreDefaults = false);
        IBrowserControl CreateBrowserControl(IJavascriptBindingObject bindingObject, bool ignoreDefaults = false);
        IBrowserControl CreateBrowserControl(string address, bool ignoreDefaults = false);
        /// <summary>
        /// No overload takes both an address and an ILoadableHtml, so each call passes at most one
        /// content source.
        /// </summary>
        IBrowserControl CreateBrowserControl(ILoadableHtml loadableHtml, bool ignoreDefaults = false);
        IBrowserControl CreateBrowserControl(string address, IJavascriptBindingObject bindingObject, bool ignoreDefaults = false);
        IBrowserControl CreateBrowserControl(ILoadableHtml loadableHtml, IJavascriptBindingObject bindingObject, bool ignoreDefaults = false);
        /// <summary>
        /// No overload pairs a control type with a binding object alone.
        /// </summary>
        IBrowserControl CreateBrowserControl(BrowserControlType controlType, bool ignoreDefaults = false);
        IBrowserControl CreateBrowserControl(BrowserControlType controlType, string address, bool ignoreDefaults = false);
        IBrowserControl CreateBrowserControl(BrowserControlType controlType, ILoadableHtml loadableHtml, bool ignoreDefaults = false);
        IBrowserControl CreateBrowserControl(BrowserControlType controlType, string address, IJavascriptBindingObject bindingObject, bool ignoreDefaults = false);
        IBrowserControl CreateBrowserControl(BrowserControlType controlType, ILoadableHtml loadableHtml, IJavascriptBindingObject bindingObject, bool ignoreDefaults = false);
    }
}
