/*
 * Contract for a REST client against the hypervisor API. It provides typed GET, POST, PUT and
 * DELETE calls addressed by request URI, a paginated GET, and a setter for the API version.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Daldario.Viis.Hypervisors.FusionCompute.Models;

namespace Daldario.Viis.Hypervisors.FusionCompute.Interfaces
{
    public interface IFcRestHandler
    {
        /// <summary>
        /// Each response is parsed as TResult, which must be a ResultDtoBase of TItem, and the
        /// items are returned as one array.
        /// </summary>
        Task<TItem[]> GetPaginatedAsync<TItem, TResult>(string requestUri, IDictionary<string, string>? parameters = null) where TResult : ResultDtoBase<TItem>;
        
        Task<T> GetAsync<T>(string requestUri, IDictionary<string, string>? parameters = null);
        
        Task PostAsync(string requestUri, IDictionary<string, object?>? parameters = null);
     
        /// <summary>
        /// Only this overload lets the caller choose error handling; the non-generic PostAsync
        /// takes no mode.
        /// </summary>
        Task<T> PostAsync<T>(string requestUri, ErrorResponseHandlingMode errorResponseHandlingMode = ErrorResponseHandlingMode.None, IDictionary<string, object?>? parameters = null);
        
        Task PutAsync(string requestUri, IDictionary<string, object?> parameters);
     
        Task<T> DeleteAsync<T>(string requestUri, IDictionary<string, string>? parameters = null);

        void SetApiVersion(string version);
    }
}
