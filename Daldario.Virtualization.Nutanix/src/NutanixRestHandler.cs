/*
 * Wraps one HttpClient for a Nutanix REST API, with basic authentication, JSON Accept headers and
 * a logging handler set up once in the constructor. Every request ends in SendAsync, which turns
 * any non-success status into an HttpStatusCodeException. GET requests carry their parameters in
 * the query string, and POST requests serialize them as a JSON body, both through one shared
 * static serializer. Three pagination helpers loop on these calls, advancing an offset or page
 * number until the collected count reaches the total the server reports. Dispose releases the
 * client along with its handler chain.
 */
using CertificateHelper;
using Common;
using Common.Nutanix;
using HttpUtilities;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using Daldario.Virtualization.Nutanix.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Virtualization.Nutanix
{
    public class NutanixRestHandler
        : IDisposable
    {
        /// <summary>
        /// Page size sent as "length" by the offset-based helpers; the page-number helper does not
        /// send it.
        /// </summary>
        private const int EntitiesPerPage = 300;
        /// <summary>
        /// Static, so every handler instance shares one serializer for request bodies and response
        /// parsing.
        /// </summary>
        private static readonly ISerializer _serializer = new JsonSerializer();

        private readonly HttpClient _httpClient;
        private readonly IComponentLogger _logger;

        public NutanixRestHandler(ServiceAddress address, string username, string password, string apiAddress, IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(GetType());
            _httpClient = CreateHttpClient(address, username, password, apiAddress, _logger);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            // The status check below is the only error mapping; transport failures surface as
            // whatever HttpClient throws.
            HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // The content is released before the throw, but the response itself stays
                // reachable through the exception's Response property.
                response.Content?.Dispose();
                throw new HttpStatusCodeException(response);
            }

            return response;
        }

        /// <summary>
        /// Pages a POST list endpoint, sending the running count as the offset so each page starts
        /// where the last one ended. With TotalMatches 650 it requests offsets 0, 300 and 600 and
        /// stops once 650 items are held. An empty or missing page ends the loop early, so the
        /// result can be shorter than TotalMatches. A caller's dictionary gets its "offset" and
        /// "length" entries overwritten.
        /// </summary>
        public async Task<TItem[]> GetPaginatedAsync<TItem>(string requestUri, IDictionary<string, object> parameters = null)
        {
            var result = new List<TItem>();

            ListDtoBaseV3<TItem> current;
            do
            {
                current = await GetPageAsync<ListDtoBaseV3<TItem>>(
                    requestUri,
                    offset: result.Count,
                    limit: EntitiesPerPage,
                    parameters)
                    .ConfigureAwait(false);

                if (current.Entities == null || current.Entities.Length == 0)
                {
                    _logger.Trace($"GetPaginatedAsync ({typeof(TItem)}): unexpected empty result.");
                    break;
                }

                result.AddRange(current.Entities);
            }
            while (result.Count < current.Metadata.TotalMatches);

            return result.ToArray();
        }

        /// <summary>
        /// Offset-based paging for GET endpoints, with the same stopping rules as GetPaginatedAsync
        /// but compared against GrandTotalEntities.
        /// </summary>
        public async Task<TItem[]> GetPaginatedV2ByOffsetAsync<TItem>(string requestUri, IDictionary<string, string> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }

            var result = new List<TItem>();

            Daldario.Virtualization.Nutanix.Models.V2.ListDtoV2<TItem> current;
            do
            {
                // Written into the same dictionary each pass, so they replace the previous page's
                // values instead of adding duplicate keys.
                parameters["offset"] = result.Count.ToString();
                parameters["length"] = EntitiesPerPage.ToString();

                current = await GetAsync<Daldario.Virtualization.Nutanix.Models.V2.ListDtoV2<TItem>>(
                    requestUri,
                    parameters)
                    .ConfigureAwait(false);

                if (current.Entities == null || current.Entities.Length == 0)
                {
                    _logger.Trace($"GetPaginatedV2ByOffsetAsync ({typeof(TItem)}): unexpected empty result.");
                    break;
                }

                result.AddRange(current.Entities);
            }
            while (result.Count < current.Metadata.GrandTotalEntities);

            return result.ToArray();
        }

        /// <summary>
        /// Pages by a 1-based page number and leaves the page size to the server. The loop stops on
        /// an empty page or once the count reaches GrandTotalEntities. With 250 entities and 100
        /// per page, it requests pages 1, 2 and 3.
        /// </summary>
        public async Task<TItem[]> GetPaginatedV2ByPageAsync<TItem>(string requestUri, IDictionary<string, string> parameters = null)
        {
            int page = 1;
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }

            var result = new List<TItem>();

            Daldario.Virtualization.Nutanix.Models.V2.ListDtoV2<TItem> current;
            do
            {
                parameters["page"] = page.ToString();

                current = await GetAsync<Daldario.Virtualization.Nutanix.Models.V2.ListDtoV2<TItem>>(
                    requestUri,
                    parameters)
                    .ConfigureAwait(false);

                if (current.Entities == null || current.Entities.Length == 0)
                {
                    _logger.Trace($"GetPaginatedV2ByPageAsync ({typeof(TItem)}): unexpected empty result.");
                    break;
                }

                result.AddRange(current.Entities);
                // Advanced only after a non-empty page, because an empty one has already left the
                // loop.
                page++;
            }
            while (result.Count < current.Metadata.GrandTotalEntities);

            return result.ToArray();
        }

        public async Task<T> GetAsync<T>(string requestUri, IDictionary<string, string> parameters = null)
        {
            return await SendAsQueryStringEncodedAsync<T>(HttpMethod.Get, requestUri, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the dictionary as the JSON body; a null dictionary means a POST with no body.
        /// </summary>
        public async Task<TResponseContent> PostAsync<TResponseContent>(string requestUri, IDictionary<string, object> parameters = null)
        {
            return await PostAsync<IDictionary<string, object>, TResponseContent>(requestUri, parameters).ConfigureAwait(false);
        }

        public async Task<TResponseContent> PostAsync<TRequestContent, TResponseContent>(string requestUri, TRequestContent content) where TRequestContent : class
        {
            return await SendAsJsonAsync<TRequestContent, TResponseContent>(HttpMethod.Post, requestUri, content).ConfigureAwait(false);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        /// <summary>
        /// Adds the offset and length to the body and posts it. These values are boxed ints here,
        /// so they are serialized as JSON numbers rather than strings.
        /// </summary>
        private async Task<TResult> GetPageAsync<TResult>(string requestUri, int offset, int limit, IDictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

            parameters["offset"] = offset;
            parameters["length"] = limit;

            return await PostAsync<TResult>(requestUri, parameters).ConfigureAwait(false);
        }

        private async Task<TResponseContent> SendAsJsonAsync<TRequestContent, TResponseContent>(HttpMethod method, string requestUri, TRequestContent content = null) where TRequestContent : class
        {
            // Disposing the response once it is read releases the connection; the caller gets only
            // the deserialized value.
            using (HttpResponseMessage response = await SendAsJsonAsync(method, requestUri, content).ConfigureAwait(false))
            {
                return await response.Content.ReadAsAsync<TResponseContent>(_serializer).ConfigureAwait(false);
            }
        }

        private async Task<HttpResponseMessage> SendAsJsonAsync<T>(HttpMethod method, string requestUri, T content = null) where T : class
        {
            // The request is disposed when SendAsync returns, which also disposes any content
            // attached to it.
            using (var request = new HttpRequestMessage(method, requestUri))
            {
                if (content != null)
                {
                    request.Content = _serializer.SerializeToHttpContent(content);
                }

                return await SendAsync(request);
            }
        }

        /// <summary>
        /// Builds the query through HttpUtility's collection, whose ToString URL-encodes keys and
        /// values, for example "offset=0&amp;length=300". A non-null but empty dictionary still
        /// appends a bare "?".
        /// </summary>
        private async Task<T> SendAsQueryStringEncodedAsync<T>(HttpMethod method, string requestUri, IDictionary<string, string> parameters = null)
        {
            if (parameters != null)
            {
                var query = HttpUtility.ParseQueryString(string.Empty);
                foreach (KeyValuePair<string, string> pair in parameters)
                {
                    query.Add(pair.Key, pair.Value);
                }

                // Appended to the relative URI, which is later resolved against BaseAddress.
                requestUri += "?" + query;
            }

            using (var request = new HttpRequestMessage(method, requestUri))
            {
                using (HttpResponseMessage response = await SendAsync(request))
                {
                    return await response.Content.ReadAsAsync<T>(_serializer).ConfigureAwait(false);
                }
            }
        }

        private static HttpClient CreateHttpClient(ServiceAddress address, string username, string password, string apiAddress, IComponentLogger logger)
        {
            SocketsHttpHandler innerHandler = HttpClientHandlerFactory.Create();

            var handler = new LoggingMessageHandler(logger, new NutanixSensitiveDataRemover(), innerHandler);
            try
            {
                var httpClient = new HttpClient(handler);
                // The trailing slash keeps apiAddress in the path when relative URIs are combined
                // with it; a relative URI starting with "/" would replace the whole path instead.
                // The port falls back to the default Nutanix port when the address has none.
                httpClient.BaseAddress = new Uri($"https://{address.Host}:{address.Port.ValueOr(ServicePort.DefaultNutanixPort).AsInt}/{apiAddress}/");
                // Basic authentication: base64 of the UTF-8 text "username:password", sent with
                // every request.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
                httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en_US"));
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json") { CharSet = "UTF-8" });
                return httpClient;
            }
            catch
            {
                // Only reached if building the client fails; once the client exists, its own
                // disposal releases the handler.
                handler.Dispose();
                throw;
            }
        }
    }
}
