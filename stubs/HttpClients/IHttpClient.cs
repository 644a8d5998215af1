// Stand-in for the maker's HttpClients library: the interface of its authenticated HTTP client,
// with the members EmbeddedBrowser calls. Implementations are supplied by the library's callers.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace HttpClients
{
    /// <summary>
    /// An HTTP client bound to one API base address, which adds its own credentials to each request.
    /// </summary>
    public interface IHttpClient
    {
        /// <summary>
        /// The base address of the API the client serves.
        /// </summary>
        Uri BaseAddress { get; }

        Task<HttpResponseMessage> GetAsync(string requestUri);

        Task<HttpResponseMessage> DeleteAsync(string requestUri);

        /// <summary>
        /// Sends a request; <paramref name="content"/> is an HttpContent sent as it is, or any other object sent as JSON.
        /// </summary>
        Task<HttpResponseMessage> SendAsync(HttpMethod method, string requestUri, object content);
    }
}
