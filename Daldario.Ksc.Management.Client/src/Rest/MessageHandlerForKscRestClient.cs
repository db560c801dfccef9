/*
 * Sits in the HTTP handler chain and forces every outgoing request body to be labelled as UTF-8
 * JSON. Any content type set earlier is replaced before the request goes to the inner handler.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Daldario.Ksc.Management.Client.Rest
{
    internal class MessageHandlerForKscRestClient : DelegatingHandler
    {
        public MessageHandlerForKscRestClient(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A request with no body cannot carry content headers, so it is rejected here instead
            // of being sent.
            if (request.Content == null)
            {
                throw new NullReferenceException("Failed to set headers content type because request content is null");
            }
            // Encoding.UTF8.WebName is "utf-8", so the header reads application/json;
            // charset=utf-8.
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = Encoding.UTF8.WebName };

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
