using EmbeddedBrowser.Enums;
using EmbeddedBrowser.Interfaces;
using HttpClients;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EmbeddedBrowser.Classes
{
    /// <summary>
    /// Creates IBrowserControl instance configured as specified in the factory.
    /// </summary>
    public sealed class ApiBrowserControlFactory : BrowserControlFactory, IAuthenticatedBrowserControlFactory
    {
        private HashSet<IHttpClient> _defaultHttpClients =
            new HashSet<IHttpClient>();

        public ApiBrowserControlFactory()
        {
        }

        public ApiBrowserControlFactory(IEnumerable<IHttpClient> apiRequestRouterSet)
        {
            foreach (var item in apiRequestRouterSet)
            {
                _defaultHttpClients.Add(item);
            }
        }

        /// <summary>
        /// Registers the specified API request client as a default for the factory.
        /// </summary>
        /// <param name="apiRequestClient">The client to add.</param>
        public bool AddDefaultApiRequestClient(IHttpClient apiRequestClient)
        {
            return _defaultHttpClients.Add(apiRequestClient);
        }

        /// <summary>
        /// Removes the specified API request client from the default clients.
        /// </summary>
        /// <param name="apiRequestClient">The client to remove.</param>
        /// <returns></returns>
        public bool RemoveDefaultApiRequestClient(IHttpClient apiRequestClient)
        {
            return _defaultHttpClients.RemoveWhere(c => c.BaseAddress == apiRequestClient.BaseAddress) > 0;
        }

        /// <summary>
        /// Removes the API request clients matching the specified base address from the default clients.
        /// </summary>
        /// <param name="apiRequestClientBaseAddress">The API base Uri associated with the client to remove.</param>
        /// <returns></returns>
        public bool RemoveDefaultApiRequestClient(Uri apiRequestClientBaseAddress)
        {
            return _defaultHttpClients.RemoveWhere(c => c.BaseAddress == apiRequestClientBaseAddress) > 0;
        }

        /// <summary>
        /// Replaces the existing default API request clients with the specified clients. 
        /// </summary>
        /// <param name="apiRequestClients">The clients to set.</param>
        public void SetDefaultApiRequestClients(IEnumerable<IHttpClient> apiRequestClients)
        {
            _defaultHttpClients = new HashSet<IHttpClient>();
            foreach (var item in apiRequestClients)
            {
                _defaultHttpClients.Add(item);
            }
        }

        /// <summary>
        /// Returns collection of the base addresses (URI) for all registered default API request clients.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyCollection<Uri> GetRegisteredDefaultApiBaseAddresses()
        {
            return _defaultHttpClients.Select(c => c.BaseAddress).Distinct().ToList();
        }

        public IBrowserControl CreateBrowserControl(
            BrowserControlType controlType,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: null,
                    controlType: controlType,
                    address: null,
                    loadableHtml: loadableHtml,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
                    controlType: BrowserControlType.Default,
                    address: null,
                    loadableHtml: null,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
                    controlType: BrowserControlType.Default,
                    address: null,
                    loadableHtml: null,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            string address,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
                    controlType: BrowserControlType.Default,
                    address: address,
                    loadableHtml: null,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="loadableHtml">Specifies local HTML to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            ILoadableHtml loadableHtml,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
                    controlType: BrowserControlType.Default,
                    address: null,
                    loadableHtml: loadableHtml,
                    bindingObject: null,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            string address,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
                    controlType: BrowserControlType.Default,
                    address: address,
                    loadableHtml: null,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="loadableHtml">Specifies local HTML to display on construction.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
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
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            BrowserControlType controlType,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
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
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            BrowserControlType controlType,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
                    controlType: controlType,
                    address: null,
                    loadableHtml: null,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Creates a type of IBrowserControl, configured with the specified settings (and
        /// the defaults for the factory).
        /// </summary>
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            BrowserControlType controlType,
            string address,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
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
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="loadableHtml">Specifies local HTML to display on construction.</param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            BrowserControlType controlType,
            ILoadableHtml loadableHtml,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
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
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
        /// <param name="controlType">One of the browser types defined in BrowserControlType.</param>
        /// <param name="address">Specifies an existing page to display on construction.</param>
        /// <param name="bindingObject">
        /// A javascript binding object to associate with the browser.
        /// Each time the browser is associated with a new URI, if a repeat URI already has bindings set, they will be disposed, 
        /// and only the new executable bindings will be active. Use the 'Done' callback in the parameter list for the javascript 
        /// method called internally or in a created page to know when the javascript is safe to call.
        /// </param>
        /// <param name="ignoreDefaults">If true, factory default values are ignored.</param>
        public IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            BrowserControlType controlType,
            string address,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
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
        /// <param name="apiRequestClient">The API request client for creating an authenticated (header injected) IBrowserControl.</param>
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
            IHttpClient apiRequestClient,
            BrowserControlType controlType,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: apiRequestClient,
                    controlType: controlType,
                    address: null,
                    loadableHtml: loadableHtml,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        /// <summary>
        /// Every overload inherited from BrowserControlFactory ends here: creates an API browser control
        /// carrying the factory's default API request clients (unless ignoreDefaults is set).
        /// </summary>
        protected internal override IBrowserControl CreateBrowserControl(
            BrowserControlType controlType,
            string address,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            return
                CreateBrowserControl(
                    apiRequestClient: null,
                    controlType: controlType,
                    address: address,
                    loadableHtml: loadableHtml,
                    bindingObject: bindingObject,
                    ignoreDefaults: ignoreDefaults);
        }

        internal IBrowserControl CreateBrowserControl(
            IHttpClient apiRequestClient,
            BrowserControlType controlType,
            string address,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false)
        {
            var apiRequestClientsByBaseAddress = new Dictionary<Uri, IHttpClient>();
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

                foreach (var client in _defaultHttpClients)
                {
                    if (!apiRequestClientsByBaseAddress.ContainsKey(client.BaseAddress))
                    {
                        apiRequestClientsByBaseAddress.Add(client.BaseAddress, client);
                    }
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

            if (apiRequestClient != null)
            {
                apiRequestClientsByBaseAddress[apiRequestClient.BaseAddress] = apiRequestClient;
            }

            IEnumerable<IHttpClient> apiRequestClients = null;
            if (apiRequestClientsByBaseAddress.Count() > 0)
            {
                apiRequestClients = apiRequestClientsByBaseAddress.Values;
            }

            switch (controlType)
            {
                case BrowserControlType.Offscreen:
                    return (new EmbeddedBrowser.Offscreen.ApiBrowserControl(apiRequestClients, address, loadableHtml, bindingObjectCollection));
                case BrowserControlType.WinForms:
                    return (new EmbeddedBrowser.WinForms.ApiBrowserControl(apiRequestClients, address, loadableHtml, bindingObjectCollection));
#if WPF
                case BrowserControlType.Wpf:
                    return (new EmbeddedBrowser.Wpf.ApiBrowserControl(apiRequestClients, address, loadableHtml, bindingObjectCollection));
#endif
                default:
                    throw new InvalidOperationException("BrowserControlType is not defined for the factory. A type must be specified either as a default, or with the browser creation call.");
            }
        }
    }
}
