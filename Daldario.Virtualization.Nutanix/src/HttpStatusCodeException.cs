/*
 * Adds a ready-made message built from the response's status code and reason phrase.
 */
using System.Net.Http;

namespace Daldario.Virtualization.Nutanix
{
    public class HttpStatusCodeException : HttpResponseException
    {
        public HttpStatusCodeException(HttpResponseMessage response)
            : base(response, message: $"Response status code does not indicate success: {response.StatusCode} ({response.ReasonPhrase}).")
        {
        }
    }
}
