using EmbeddedBrowser.Enums;
using HttpClients;
using System;
using System.Collections.Generic;

namespace EmbeddedBrowser.Interfaces
{
    /// <summary>
    /// Internal factory variant whose creation overloads all take the API request client first and
    /// an ignoreDefaults flag last.
    /// </summary>
    internal interface IAuthenticatedBrowserControlFactory : IBrowserControlFactory
    {
        /// <summary>
        /// Registers the specified API request client as a default for the factory.
        /// </summary>
        /// <param name="apiRequestClient">The API request client to add.</param>
        bool AddDefaultApiRequestClient(IHttpClient apiRequestClient);

        /// <summary>
        /// Removes the specified API request client from the default clients.
        /// </summary>
        /// <param name="apiRequestClient">The client to remove.</param>
        /// <returns></returns>
        bool RemoveDefaultApiRequestClient(IHttpClient apiRequestClient);

        /// <summary>
        /// Removes the API request client created at the specified base Uri from the default clients.
        /// </summary>
        /// <param name="apiRequestClientBaseAddress">The API base Uri associated with the client to remove.</param>
        bool RemoveDefaultApiRequestClient(Uri apiRequestClientBaseAddress);

        /// <summary>
        /// Replaces the existing default API request clients with the specified clients. 
        /// </summary>
        /// <param name="apiRequestClients">The clients to set.</param>
        void SetDefaultApiRequestClients(IEnumerable<IHttpClient> apiRequestClients);

        /// <summary>
        /// Returns collection of the base addresses (URI) for all registered default API request clients.
        /// </summary>
        /// <returns></returns>
        IReadOnlyCollection<Uri> GetRegisteredDefaultApiBaseAddresses();

        /// <summary>
        /// Twelve overloads: with or without a BrowserControlType, times no content, an address
        /// string or an ILoadableHtml, times with or without a binding object (2 × 3 × 2).
        /// </summary>
        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
          bool ignoreDefaults = false);

        /// <summary>
        /// Because ignoreDefaults is optional, a literal null second argument fits the string,
        /// ILoadableHtml and binding-object overloads alike and will not compile; cast it to pick
        /// one.
        /// </summary>
        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            string address,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            ILoadableHtml loadableHtml,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            string address,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false);

        /// <summary>
        /// The false default for ignoreDefaults applies only when calling through this interface
        /// type; calls through an implementing class use that class's own default.
        /// </summary>
        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            BrowserControlType controlType,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            BrowserControlType controlType,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            BrowserControlType controlType,
            string address,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            BrowserControlType controlType,
            ILoadableHtml loadableHtml,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            BrowserControlType controlType,
            string address,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false);

        IBrowserControl CreateBrowserControl(IHttpClient apiRequestClient,
            BrowserControlType controlType,
            ILoadableHtml loadableHtml,
            IJavascriptBindingObject bindingObject,
            bool ignoreDefaults = false);
    }
}
