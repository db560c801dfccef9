/*
 * Defines an HttpRequestException that also keeps the HttpResponseMessage which caused it, so
 * callers can inspect the status and headers.
 */
using System.Net.Http;

namespace Daldario.Virtualization.Nutanix
{
    public class HttpResponseException : HttpRequestException
    {
        /// <summary>
        /// Requires a non-null response, because its StatusCode is read before the base constructor
        /// runs.
        /// </summary>
        public HttpResponseException(HttpResponseMessage response, string message = null, System.Exception innerException = null)
            : base(message, innerException, response.StatusCode)
        {
            Response = response;
        }

        public HttpResponseMessage Response { get; }
    }
}
