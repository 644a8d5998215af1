using EmbeddedBrowser.Enums;
using EmbeddedBrowser.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EmbeddedBrowser.Classes
{
    /// <summary>
    /// Creates IBrowserControl instance configured as specified in the factory.
    /// </summary>
    public class BrowserControlFactory : IBrowserControlFactory
    {
        public BrowserControlFactory()
        { }

        private BrowserControlType _defaultControlType;
        /// <summary>
        /// Sets a default browser control type for the factory.
        /// </summary>
        public BrowserControlType DefaultControlType
        {
            get
            {
                return (_defaultControlType);
            }
            set
            {
                if (value < 0)
                {
                    _defaultControlType = BrowserControlType.Unknown;
                }
                else
                {
                    _defaultControlType = value;
                }
            }
        }

        private string _defaultAddress;
        /// <summary>
        /// Sets the default address of the factory.
        /// </summary>
        public string DefaultAddress
        {
            get
            {
                return (_defaultAddress);
            }
            set
            {
                _defaultAddress = value;
            }
        }

        private string _defaultHtml;
        /// <summary>
        /// Sets the default HTML of the factory.
        /// </summary>
        public string DefaultHtml
        {
            get
            {
                return (_defaultHtml);
            }
            set
            {
                _defaultHtml = value;
            }
        }

        private IJavascriptBindingObject _DefaultJavascriptBindingObject;
        /// <summary>
        /// Registers a factory-wide javascript binding object.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// </summary>
        public IJavascriptBindingObject DefaultJavascriptBindingObject
        {
            get
            {
                return (_DefaultJavascriptBindingObject);
            }
            set
            {
                _DefaultJavascriptBindingObject = value;
            }
        }

        public void SetDefaultAddressAndHtml(ILoadableHtml loadableHtml)
        {
            DefaultAddress = loadableHtml.Url.ToString();
            DefaultHtml = Common.GetHtmlInUTF8(loadableHtml);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: BrowserControlType.Default,
                    address: null,
                    loadableHtml: null,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl,configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            BrowserControlType controlType,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: controlType,
                    address: null,
                    loadableHtml: null,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            BrowserControlType controlType,
            string address,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: controlType,
                    address: address,
                    loadableHtml: null,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="loadableHtml">Specifies local HTML to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            BrowserControlType controlType,
            ILoadableHtml loadableHtml,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: controlType,
                    address: null,
                    loadableHtml: loadableHtml,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// Async:
        ///     Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        ///     and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        ///     method called internally or in a created page to know when the javascript is safe to call.
        /// Sync: 
        ///     If the browser used is headless (ie: running in the same process as .Net), methods of this object ares"synchronous". 
        ///     Their 'Done' callback may be used, or they may be called directly.
        ///     If the browser is not headless, and therefore interprocess communication is used, all calls will be asynchronous, 
        ///     and the 'Done' callback must be used.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            BrowserControlType controlType,
            string address,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: controlType,
                    address: address,
                    loadableHtml: null,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="loadableHtml">Specifies local HTML to display on construction.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            BrowserControlType controlType,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: controlType,
                    address: null,
                    loadableHtml: loadableHtml,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates an IBrowserControl object, configured as specified in the factory.
        /// </summary>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// Async:
        ///     Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        ///     and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        ///     method called internally or in a created page to know when the javascript is safe to call.
        /// Sync: 
        ///     If the browser used is headless (ie: running in the same process as .Net), methods of this object ares"synchronous". 
        ///     Their 'Done' callback may be used, or they may be called directly.
        ///     If the browser is not headless, and therefore interprocess communication is used, all calls will be asynchronous, 
        ///     and the 'Done' callback must be used.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: BrowserControlType.Default,
                    address: null,
                    loadableHtml: null,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates an IBrowserControl object, configured as specified in the factory.
        /// </summary>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            string address,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: BrowserControlType.Default,
                    address: address,
                    loadableHtml: null,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates an IBrowserControl object, configured as specified in the factory.
        /// </summary>
        /// <param name="loadableHtml">Specifies local HTML to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            ILoadableHtml loadableHtml,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: BrowserControlType.Default,
                    address: null,
                    loadableHtml: loadableHtml,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates an IBrowserControl object, configured as specified in the factory.
        /// </summary>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// Async:
        ///     Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        ///     and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        ///     method called internally or in a created page to know when the javascript is safe to call.
        /// Sync: 
        ///     If the browser used is headless (ie: running in the same process as .Net), methods of this object ares"synchronous". 
        ///     Their 'Done' callback may be used, or they may be called directly.
        ///     If the browser is not headless, and therefore interprocess communication is used, all calls will be asynchronous, 
        ///     and the 'Done' callback must be used.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            string address,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: BrowserControlType.Default,
                    address: address,
                    loadableHtml: null,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates an IBrowserControl object, configured as specified in the factory.
        /// </summary>
        /// <param name="loadableHtml">Specifies local HTML to display on construction.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// Async:
        ///     Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        ///     and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        ///     method called internally or in a created page to know when the javascript is safe to call.
        /// Sync: 
        ///     If the browser used is headless (ie: running in the same process as .Net), methods of this object ares"synchronous". 
        ///     Their 'Done' callback may be used, or they may be called directly.
        ///     If the browser is not headless, and therefore interprocess communication is used, all calls will be asynchronous, 
        ///     and the 'Done' callback must be used.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    controlType: BrowserControlType.Default,
                    address: null,
                    loadableHtml: loadableHtml,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        /// <param name="loadableHtml">Specifies local HTML to display on construction.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// Async:
        ///     Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        ///     and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        ///     method called internally or in a created page to know when the javascript is safe to call.
        /// Sync: 
        ///     If the browser used is headless (ie: running in the same process as .Net), methods of this object ares"synchronous". 
        ///     Their 'Done' callback may be used, or they may be called directly.
        ///     If the browser is not headless, and therefore interprocess communication is used, all calls will be asynchronous, 
        ///     and the 'Done' callback must be used.
        /// </param>
        protected internal virtual IBrowserControl CreateBrowserControl(
            BrowserControlType controlType,
            string address,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            var bindingObjects = new Dictionary<string, IJavascriptBindingObject>();

            if (!ignoreDefaults)
            {
                if (address == null && loadableHtml == null)
                {
                    if (DefaultAddress == null)
                    {
                        throw (new Exception("An address needs to be specified, or a default defined for the factory."));
                    }
                    else
                    {
                        if (DefaultHtml == null)
                        {
                            address = DefaultAddress;
                        }
                        else
                        {
                            if (Uri.TryCreate(DefaultAddress, UriKind.Absolute, out var defaultUri))
                            {
                                loadableHtml = new LoadableHtml(defaultUri, DefaultHtml, System.Text.Encoding.UTF8);
                            }
                            else
                            {
                                address = DefaultAddress;
                            }
                        }
                    }
                }
                if (DefaultJavascriptBindingObject != null)
                {
                    bindingObjects.Add(DefaultJavascriptBindingObject.Name, DefaultJavascriptBindingObject);
                }
            }

            if (controlType == BrowserControlType.Default)
            {
                controlType = DefaultControlType;
            }

            if (bindingObject != null)
            {
                if (bindingObjects.ContainsKey(bindingObject.Name))
                {
                    bindingObjects[bindingObject.Name] = bindingObject;
                }
                else
                {
                    bindingObjects.Add(bindingObject.Name, bindingObject);
                }
            }

            IEnumerable<IJavascriptBindingObject> bindingObjectCollection = null;
            if (bindingObjects.Count() > 0)
            {
                bindingObjectCollection = bindingObjects.Values;
            }

            switch (controlType)
            {
                case BrowserControlType.Offscreen:
                    return (new EmbeddedBrowser.Offscreen.BrowserControl(address, loadableHtml, bindingObjectCollection));
                case BrowserControlType.WinForms:
                    return (new EmbeddedBrowser.WinForms.BrowserControl(address, loadableHtml, bindingObjectCollection));
#if WPF
                case BrowserControlType.Wpf:
                    return (new EmbeddedBrowser.Wpf.BrowserControl(address, loadableHtml, bindingObjectCollection));
#endif
                default:
                    throw new InvalidOperationException("BrowserControlType is not defined for the factory. A type must be specified either as a default, or with the browser creation call.");
            }
        }
    }
}
