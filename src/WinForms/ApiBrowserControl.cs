/*
 * Provides the WinForms version of the API browser control, which sends browser resource requests
 * through a changeable set of HTTP clients. Every public constructor wraps its arguments and
 * chains into the internal four-argument constructor. That constructor creates a
 * CustomResourceHandlerFactory and gives it to the WinForms BrowserControl, with null request and
 * context menu handlers so the base falls back to its defaults. The factory is then read back into
 * a field that all later operations share. Clients are removed by base address, and the bool
 * results report whether any registration changed.
 */
using System;
using System.Collections.Generic;
using EmbeddedBrowser.Interfaces;
using HttpClients;
using CefSharp;

namespace EmbeddedBrowser.WinForms
{
    public sealed class ApiBrowserControl : 
        BrowserControl, IAuthenticatedBrowserControl
    {
        /// <summary>
        /// Set only in the constructor. The base constructor uses the given factory when it is
        /// non-null, so this cast finds the same instance.
        /// </summary>
        private EmbeddedBrowser.Internal.CustomResourceHandlerFactory _customResourceHandlerFactory;

        #region Set API request client(s)
        /// <summary>
        /// Gives the factory a null client sequence. Each single-client constructor below gives it
        /// a one-element array instead, even when that one client is null.
        /// </summary>
        public ApiBrowserControl()
            : this(null, null, null, null)
        {
        }
        public ApiBrowserControl(IHttpClient apiRequestRouter)
            : this(new[] { apiRequestRouter }, null, null, null)
        {
        }
        public ApiBrowserControl(IHttpClient apiRequestRouter, string address)
            : this(new[] { apiRequestRouter }, address, null, null)
        {
        }
        public ApiBrowserControl(IHttpClient apiRequestRouter, ILoadableHtml loadableHtml)
            : this(new[] { apiRequestRouter }, null, loadableHtml, null)
        {

        }
        public ApiBrowserControl(IHttpClient apiRequestRouter, IJavascriptBindingObject bindingObject)
            : this(new[] { apiRequestRouter }, null, null, new[] { bindingObject })
        {
        }
        public ApiBrowserControl(IHttpClient apiRequestRouter, string address, IJavascriptBindingObject bindingObject)
            : this(new[] { apiRequestRouter }, address, null, new[] { bindingObject })
        {
        }
        public ApiBrowserControl(IHttpClient apiRequestRouter, ILoadableHtml loadableHtml, IJavascriptBindingObject bindingObject)
            : this(new[] { apiRequestRouter }, null, loadableHtml, new[] { bindingObject })
        {

        }
        #endregion

        /// <summary>
        /// The two nulls select CustomRequestHandler and DoNotShowContextMenuHandler in the base
        /// constructor. This constructor is internal, so outside callers use the overloads above.
        /// </summary>
        internal ApiBrowserControl(IEnumerable<IHttpClient> apiRequestRouters, string address, ILoadableHtml loadableHtml, IEnumerable<IJavascriptBindingObject> bindingObjects)
            : base(address, loadableHtml, bindingObjects, new EmbeddedBrowser.Internal.CustomResourceHandlerFactory(apiRequestRouters), null, null)
        {
            _customResourceHandlerFactory = _browser.ResourceHandlerFactory as EmbeddedBrowser.Internal.CustomResourceHandlerFactory;
        }

        #region IAuthenticatedBrowserControl members

        public bool AddApiRequestClient(IHttpClient apiRequestClient)
        {
            return _customResourceHandlerFactory.AddHttpClient(apiRequestClient);
        }

        /// <summary>
        /// Attempts every add without stopping. The result is true only if each add succeeded; an
        /// empty input yields true.
        /// </summary>
        public bool AddApiRequestClients(IEnumerable<IHttpClient> apiRequestClients)
        {
            var hasAddedAll = true;

            foreach (var requestClient in apiRequestClients)
            {
                if (!_customResourceHandlerFactory.AddHttpClient(requestClient))
                {
                    hasAddedAll = false;
                }
            }

            return hasAddedAll;
        }

        public IReadOnlyCollection<Uri> GetRegisteredApiBaseAddresses()
        {
            return _customResourceHandlerFactory.GetRegisteredAddresses();
        }

        /// <summary>
        /// Looks up the client by its BaseAddress, so any registration under that address counts. A
        /// null argument throws before the factory is reached.
        /// </summary>
        public bool RemoveApiRequestClient(IHttpClient apiRequestClient)
        {
            return _customResourceHandlerFactory.RemoveHttpClient(apiRequestClient.BaseAddress) > 0;
        }

        /// <summary>
        /// Returns true if at least one address was removed in total. For example, removal counts
        /// 0, 2 and 0 sum to 2, which gives true. An empty input gives false.
        /// </summary>
        public bool RemoveApiRequestClients(IEnumerable<IHttpClient> apiRequestClients)
        {
            var removalCount = 0;

            foreach (var requestClient in apiRequestClients)
            {
                removalCount += _customResourceHandlerFactory.RemoveHttpClient(requestClient.BaseAddress);
            }

            return removalCount > 0;
        }

        public bool RemoveApiRequestClient(Uri apiRequestClientBaseAddress)
        {
            return _customResourceHandlerFactory.RemoveHttpClient(apiRequestClientBaseAddress) > 0;
        }

        /// <summary>
        /// Same counting as the client-based overload, keyed directly by Uri.
        /// </summary>
        public bool RemoveApiRequestClients(IEnumerable<Uri> apiRequestClientBaseAddresses)
        {
            var removalCount = 0;

            foreach (var requestClientBaseAddress in apiRequestClientBaseAddresses)
            {
                removalCount += _customResourceHandlerFactory.RemoveHttpClient(requestClientBaseAddress);
            }

            return removalCount > 0;
        }

        /// <summary>
        /// Clears all registrations before re-adding, and discards each add's result.
        /// </summary>
        public void SetApiRequestClients(IEnumerable<IHttpClient> apiRequestClients)
        {
            _customResourceHandlerFactory.RemoveAllHttpClients();

            foreach (var client in apiRequestClients)
            {
                _customResourceHandlerFactory.AddHttpClient(client);
            }
        }
        #endregion
    }
}
