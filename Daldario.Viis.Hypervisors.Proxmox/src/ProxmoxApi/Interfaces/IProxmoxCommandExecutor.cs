using System.Net.Http;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces
{
    /// <summary>
    /// Builds and executes REST requests. When isSudo is true, the resource is resolved relative
    /// to a node.
    /// </summary>
    public interface IProxmoxCommandExecutor
    {
        HttpRequestMessage PrepareGetRequest(string resource, bool isSudo = true);
        HttpRequestMessage PreparePostRequest(string resource, bool isSudo = true);
        HttpRequestMessage PrepareDeleteRequest(string resource, bool isSudo = true);
        /// <summary>
        /// The response is deserialized to T.
        /// </summary>
        T ExecuteRequest<T>(HttpRequestMessage restRequest);
        T ExecuteGetRequest<T>(string resource, bool isSudo = true);
        T ExecutePostRequest<T>(string resource, bool isSudo = true);
        T ExecuteDeleteRequest<T>(string resource, bool isSudo = true);
    }
}
