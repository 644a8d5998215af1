using HttpClients;
using System;
using System.Collections.Generic;

namespace EmbeddedBrowser.Interfaces
{
    /// <summary>
    /// Defines a browser control which can use an API request client for ASYNC calls, with credential injection into header requests.
    /// </summary>
    public interface IAuthenticatedBrowserControl : IBrowserControl
    {
        /// <summary>
        /// Adds an API request client, for ASYNC page calls. 
        /// </summary>
        /// <param name="apiRequestClient">The client to add.</param>
        bool AddApiRequestClient(IHttpClient apiRequestClient);

        /// <summary>
        /// Removes the specified API request client from the clients.
        /// </summary>
        /// <param name="apiRequestClient">The client to remove.</param>
        bool RemoveApiRequestClient(IHttpClient apiRequestClient);

        /// <summary>
        /// Removes the API request client matching the specified base Uri from the clients.
        /// </summary>
        /// <param name="apiRequestClientBaseAddress">The API base Uri associated with the client to remove.</param>
        bool RemoveApiRequestClient(Uri apiRequestClientBaseAddress);

        /// <summary>
        /// Adds the specified API request clients.
        /// </summary>
        /// <param name="apiRequestClients">The clients to add.</param>
        bool AddApiRequestClients(IEnumerable<IHttpClient> apiRequestClients);

        /// <summary>
        /// Removes the specified API request clients from the clients.
        /// </summary>
        /// <param name="apiRequestClients">The clients to remove.</param>
        /// <returns></returns>
        bool RemoveApiRequestClients(IEnumerable<IHttpClient> apiRequestClients);

        /// <summary>
        /// Removes the API request clients matching the specified base Uris from the clients.
        /// </summary>
        /// <param name="apiRequestClientBaseAddresses">The API base Uris associated with the clients to remove.</param>
        bool RemoveApiRequestClients(IEnumerable<Uri> apiRequestClientBaseAddresses);

        /// <summary>
        /// Replaces the existing API request clients with the specified collection of clients.
        /// </summary>
        /// <param name="apiRequestClients">The clients collection to set.</param>
        void SetApiRequestClients(IEnumerable<IHttpClient> apiRequestClients);

        /// <summary>
        /// Returns collection of the base Uri(s) for all registered API request clients.
        /// </summary>
        IReadOnlyCollection<Uri> GetRegisteredApiBaseAddresses();
    }
}
