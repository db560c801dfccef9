/*
 * Builds relative request paths for the Proxmox API and sends them through the HTTP client with
 * only the method and the path. NodeName must be set before any node-scoped request; while it is
 * null, such a path reads "/nodes//" followed by the resource.
 */
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Virtualization.Proxmox;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi
{
    /// <summary>
    /// Sends requests through <see cref="HttpProxmoxClient"/>; a resource with isSudo set lies under
    /// the node (/nodes/{NodeName}/...), any other under the API root.
    /// </summary>
    public class ProxmoxCommandExecutor : IProxmoxCommandExecutor
    {
        private readonly HttpProxmoxClient _client;

        public ProxmoxCommandExecutor(HttpProxmoxClient client)
        {
            _client = client;
        }

        public string NodeName { get; set; }

        public HttpRequestMessage PrepareGetRequest(string resource, bool isSudo = true) => Prepare(HttpMethod.Get, resource, isSudo);

        public HttpRequestMessage PreparePostRequest(string resource, bool isSudo = true) => Prepare(HttpMethod.Post, resource, isSudo);

        public HttpRequestMessage PrepareDeleteRequest(string resource, bool isSudo = true) => Prepare(HttpMethod.Delete, resource, isSudo);

        public T ExecuteRequest<T>(HttpRequestMessage restRequest)
        {
            // The message is disposed after sending. Only its method and path reach the client, so
            // any headers or content set on it are not sent.
            using (restRequest)
            {
                return _client.Send<T>(restRequest.Method, restRequest.RequestUri!.OriginalString);
            }
        }

        public T ExecuteGetRequest<T>(string resource, bool isSudo = true) => ExecuteRequest<T>(PrepareGetRequest(resource, isSudo));

        public T ExecutePostRequest<T>(string resource, bool isSudo = true) => ExecuteRequest<T>(PreparePostRequest(resource, isSudo));

        public T ExecuteDeleteRequest<T>(string resource, bool isSudo = true) => ExecuteRequest<T>(PrepareDeleteRequest(resource, isSudo));

        /// <summary>
        /// Example: resource "qemu/101/status/current" with NodeName "pve1" gives
        /// "/nodes/pve1/qemu/101/status/current"; with isSudo false, "nodes" gives "/nodes".
        /// </summary>
        private HttpRequestMessage Prepare(HttpMethod method, string resource, bool isSudo) =>
            new(method, new Uri((isSudo ? $"/nodes/{NodeName}/" : "/") + resource, UriKind.Relative));
    }
}
