/*
 * Caches the API version of each endpoint by address. On a miss, or when the cached entry's
 * interface type differs, it loads the version synchronously under a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenstackClient.Model;

namespace OpenstackClient.Client
{
    public class EndpointInfo
    {
        public Endpoint Endpoint { get; set; }

        public string ApiVersion { get; set; }
    }

    internal class EndpointInfoCache
    {
        public EndpointInfo GetOrCreateEndpointsInfo(Endpoint endpoint, Func<Uri, Task<string>> loadApiVersionFunc)
        {
            lock (_lock)
            {
                // An entry is reused only when its interface type matches. Otherwise the version
                // is reloaded and replaces the entry, so each address holds one entry at a time.
                if (_staticEndpointsInfo.TryGetValue(endpoint.Address, out var endpointsInfo) &&
                    endpointsInfo.Endpoint.InterfaceType == endpoint.InterfaceType)
                {
                    return endpointsInfo;
                }

                // This blocks on the loader while holding the lock, so concurrent callers wait. If
                // the loader throws, nothing is stored.
                var apiVersion = loadApiVersionFunc(endpoint.Address.Url).GetAwaiter().GetResult();
                var result = new EndpointInfo {Endpoint = endpoint, ApiVersion = apiVersion};
                _staticEndpointsInfo[endpoint.Address] = result;

                return result;
            }
        }

        private readonly object _lock = new object();
        private readonly IDictionary<EndpointAddress, EndpointInfo> _staticEndpointsInfo =
            new Dictionary<EndpointAddress, EndpointInfo>();
    }
}
