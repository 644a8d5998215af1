/*
 * Hosts a Chromium browser whose resource handler factory is a CustomResourceHandlerFactory built
 * from a set of IHttpClient instances, and lets callers add, remove, list or replace those clients
 * at run time. Every constructor passes its arguments on to the four-argument constructor, which
 * gives the factory to the base BrowserControl and keeps a typed reference to it. Each client
 * method forwards to that factory. The ApiRequestClients dependency property goes through
 * SetApiRequestClients, so setting it from XAML or code replaces the whole client set.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using EmbeddedBrowser.Interfaces;
using EmbeddedBrowser.Internal;

using HttpClients;

namespace EmbeddedBrowser.Wpf
{
    public class ApiBrowserControl : BrowserControl, IAuthenticatedBrowserControl
    {
        private CustomResourceHandlerFactory _customResourceHandlerFactory;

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

        public ApiBrowserControl(IEnumerable<IHttpClient> apiRequestRouters, string address, ILoadableHtml loadableHtml, IEnumerable<IJavascriptBindingObject> bindingObjects)
            : base(address, loadableHtml, bindingObjects, new CustomResourceHandlerFactory(apiRequestRouters), null, null)
        {
            // The base constructor stores the factory in the browser because it is never null
            // here, so this cast gets back the same CustomResourceHandlerFactory instance. The
            // base constructor has already run, so _browser is set.
            _customResourceHandlerFactory = _browser.ResourceHandlerFactory as CustomResourceHandlerFactory;
        }

        public bool AddApiRequestClient(IHttpClient apiRequestClient)
        {
            // Returns whatever the factory reports for this add.
            return _customResourceHandlerFactory.AddHttpClient(apiRequestClient);
        }

        public bool AddApiRequestClients(IEnumerable<IHttpClient> apiRequestClients)
        {
            // Every client is tried even after a failure. The result is false if any add failed,
            // and true for an empty sequence.
            var allAdded = true;

            foreach (var apiRequestClient in apiRequestClients)
            {
                if (!_customResourceHandlerFactory.AddHttpClient(apiRequestClient))
                {
                    allAdded = false;
                }
            }

            return allAdded;
        }

        public IReadOnlyCollection<Uri> GetRegisteredApiBaseAddresses()
        {
            return _customResourceHandlerFactory.GetRegisteredAddresses();
        }

        public bool RemoveApiRequestClient(IHttpClient apiRequestClient)
        {
            // The factory removes by base address and returns a count. Any count above zero counts
            // as success.
            return _customResourceHandlerFactory.RemoveHttpClient(apiRequestClient.BaseAddress) > 0;
        }

        public bool RemoveApiRequestClients(IEnumerable<IHttpClient> apiRequestClients)
        {
            // Counts are summed over all clients. The result is true if at least one was removed,
            // even if others matched nothing, and false for an empty sequence.
            var removed = 0;

            foreach (var apiRequestClient in apiRequestClients)
            {
                removed += _customResourceHandlerFactory.RemoveHttpClient(apiRequestClient.BaseAddress);
            }

            return removed > 0;
        }

        public bool RemoveApiRequestClient(Uri apiRequestClientBaseAddress)
        {
            return _customResourceHandlerFactory.RemoveHttpClient(apiRequestClientBaseAddress) > 0;
        }

        public bool RemoveApiRequestClients(IEnumerable<Uri> apiRequestClientBaseAddresses)
        {
            var removed = 0;

            foreach (var apiRequestClientBaseAddress in apiRequestClientBaseAddresses)
            {
                removed += _customResourceHandlerFactory.RemoveHttpClient(apiRequestClientBaseAddress);
            }

            return removed > 0;
        }

        public void SetApiRequestClients(IEnumerable<IHttpClient> apiRequestClients)
        {
            // Clearing happens before the null check, so passing null removes all clients and adds
            // none.
            _customResourceHandlerFactory.RemoveAllHttpClients();

            if (apiRequestClients == null)
            {
                return;
            }

            foreach (var apiRequestClient in apiRequestClients)
            {
                // The result of each add is ignored here. Callers who need to know about failures
                // should use AddApiRequestClients.
                _customResourceHandlerFactory.AddHttpClient(apiRequestClient);
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Each change of this property runs OnApiRequestClientsChanged, which feeds the new value
        /// to the factory.
        /// </summary>
        public static readonly DependencyProperty ApiRequestClientsProperty = DependencyProperty.Register("ApiRequestClients", typeof(IEnumerable<IHttpClient>), typeof(ApiBrowserControl), new FrameworkPropertyMetadata(OnApiRequestClientsChanged));

        private static void OnApiRequestClientsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = ((ApiBrowserControl)d);

            // NewValue is null when the property is cleared, and SetApiRequestClients then just
            // empties the factory.
            control.SetApiRequestClients((IEnumerable<IHttpClient>)e.NewValue);
        }

        public IEnumerable<IHttpClient> ApiRequestClients
        {
            // Returns only the value last set on the property. Clients added or removed through
            // the methods above are not reflected here.
            get { return (IEnumerable<IHttpClient>)GetValue(ApiRequestClientsProperty); }
            set { SetValue(ApiRequestClientsProperty, value); }
        }

        #endregion
    }
}
