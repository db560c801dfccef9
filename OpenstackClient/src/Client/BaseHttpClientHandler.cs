/*
 * Wraps HttpClient sending for the OpenStack clients: it builds clients whose base address ends in
 * a slash, serializes request bodies or query strings, and deserializes response bodies with the
 * injected serializer. Every verb helper funnels into SendAsync(HttpClient, HttpRequestMessage,
 * CancellationToken), which turns transport failures and non-success responses into exceptions
 * through the injected delegates. The typed overloads dispose the response after reading it, while
 * the raw overloads hand the response to the caller, who then owns it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Daldario.VIIS.Serialization;
using OpenstackClient.Exceptions;
using HttpUtils = HttpUtilities.HttpUtils;

namespace OpenstackClient.Client
{
	internal class BaseHttpClientHandler
	{
		private ISerializer Serializer { get; }
		
		private Func<HttpResponseMessage, Exception> ResponseStatusToExceptionFunc { get; }
		
		private Func<Exception, Exception> ProcessExceptionFunc { get; }

		private Func<HttpMessageHandler> MessageHandlerFunc { get; }
		
		private Func<HttpRequestMessage, HttpResponseMessage, bool> IsSuccessResponseStatusCodeFunc { get; }

		public BaseHttpClientHandler(ISerializer serializer, Func<HttpMessageHandler> messageHandlerFunc,
			Func<HttpResponseMessage, Exception> responseStatusToExceptionFunc,
			Func<Exception, Exception> processExceptionFunc,
			Func<HttpRequestMessage, HttpResponseMessage, bool> isSuccessResponseStatusCodeFunc = null)
		{
			Serializer = serializer;
			MessageHandlerFunc = messageHandlerFunc;
			ResponseStatusToExceptionFunc = responseStatusToExceptionFunc;
			ProcessExceptionFunc = processExceptionFunc;
			// With no predicate given, success is HttpResponseMessage.IsSuccessStatusCode (2xx),
			// so a 404 is turned into an exception by ResponseStatusToExceptionFunc.
			IsSuccessResponseStatusCodeFunc = isSuccessResponseStatusCodeFunc ??
			                                  ((_, response) => response.IsSuccessStatusCode);
		}

		public HttpClient CreateHttpClient(Uri address, string apiBasePath,
			IEnumerable<DelegatingHandler> additionalMessageHandlers)
		{
			var messageHandler = MessageHandlerFunc();

			return string.IsNullOrWhiteSpace(apiBasePath)
				? new HttpClient(HttpUtils.CreateMessageHandlerPipeline(messageHandler, additionalMessageHandlers))
				{
					BaseAddress = address
				}
				: new HttpClient(HttpUtils.CreateMessageHandlerPipeline(messageHandler, additionalMessageHandlers))
				{
					BaseAddress = new Uri(address,
						apiBasePath.EndsWith("/", StringComparison.Ordinal) ? apiBasePath : apiBasePath + "/")
				};
		}

		public Task<T> GetAsync<T>(HttpClient httpClient, string requestUri = null,
			IDictionary<string, string> parameters = null) =>
			SendAsQueryStringEncodedAsync<T>(httpClient, HttpMethod.Get, requestUri, parameters);

		public Task<TResponseContent> PostAsync<TResponseContent>(HttpClient httpClient, string requestUri,
			IDictionary<string, object> parameters = null) =>
			PostAsync<IDictionary<string, object>, TResponseContent>(httpClient, requestUri, parameters);

		/// <summary>
		/// Returns the raw response undisposed, so the caller must dispose it.
		/// </summary>
		public Task<HttpResponseMessage> PostAsync<TRequestContent>(HttpClient httpClient, string requestUri,
			TRequestContent content)
			where TRequestContent : class =>
			SendAsync(httpClient, HttpMethod.Post, requestUri, content);

		public Task<TResponseContent> PostAsync<TRequestContent, TResponseContent>(HttpClient httpClient,
			string requestUri,
			TRequestContent content)
			where TRequestContent : class =>
			SendAsync<TRequestContent, TResponseContent>(httpClient, HttpMethod.Post, requestUri, content);

		public Task<TResponseContent> PutAsync<TResponseContent>(HttpClient httpClient, string requestUri,
			IDictionary<string, object> parameters) =>
			PutAsync<IDictionary<string, object>, TResponseContent>(httpClient, requestUri, parameters);

		public Task<TResponseContent> PutAsync<TRequestContent, TResponseContent>(HttpClient httpClient,
			string requestUri,
			TRequestContent content)
			where TRequestContent : class =>
			SendAsync<TRequestContent, TResponseContent>(httpClient, HttpMethod.Put, requestUri, content);

		public Task DeleteAsync(HttpClient httpClient, string requestUri,
			IDictionary<string, string> parameters = null) =>
			SendAsQueryStringEncodedAsync(httpClient, HttpMethod.Delete, requestUri, parameters);

		public async Task<TResponseContent> SendAsync<TRequestContent, TResponseContent>(HttpClient httpClient,
			HttpMethod method,
			string requestUri, TRequestContent content = null) where TRequestContent : class
		{
			// The response is disposed only after its body has been deserialized.
			using (var response = await SendAsync(httpClient, method, requestUri, content).ConfigureAwait(false))
			{
				return await response.Content.ReadAsAsync<TResponseContent>(Serializer);
			}
		}

		public async Task<HttpResponseMessage> SendAsync<T>(HttpClient httpClient, HttpMethod method, string requestUri,
			T content = null)
			where T : class
		{
			using (var request = new HttpRequestMessage(method, requestUri))
			{
				// A null body sends the request with no content at all.
				if (content != null)
					request.Content = Serializer.SerializeToHttpContent(content);

				// The request is disposed on return, while the response goes to the caller.
				return await SendAsync(httpClient, request).ConfigureAwait(false);
			}
		}

		public async Task<T> SendAsQueryStringEncodedAsync<T>(HttpClient httpClient, HttpMethod method,
			string requestUri,
			IDictionary<string, string> parameters = null)
		{
			if (parameters != null)
			{
				// ParseQueryString("") gives a collection whose ToString URL-encodes, so
				// {"name":"a b"} yields "?name=a+b"; an empty dictionary still appends a bare "?".
				var queryCollection = HttpUtility.ParseQueryString("");
				foreach (var (name, val) in parameters)
				{
					queryCollection.Add(name, val);
				}

				requestUri = $"{requestUri}?{queryCollection}";
			}

			using (var request = new HttpRequestMessage(method, requestUri))
			using (var response = await SendAsync(httpClient, request).ConfigureAwait(false))
			{
				return await response.Content.ReadAsAsync<T>(Serializer).ConfigureAwait(false);
			}
		}

		public async Task SendAsQueryStringEncodedAsync(HttpClient httpClient, HttpMethod method, string requestUri,
			IDictionary<string, string> parameters = null)
		{
			if (parameters != null)
			{
				var queryCollection = HttpUtility.ParseQueryString("");
				foreach (var (name, val) in parameters)
				{
					queryCollection.Add(name, val);
				}

				requestUri = $"{requestUri}?{queryCollection}";
			}

			// The response body is never read here; only success or failure matters.
			using (var request = new HttpRequestMessage(method, requestUri))
			{
				await SendAsync(httpClient, request).ConfigureAwait(false);
			}
		}

		public Task<HttpResponseMessage> SendAsync(HttpClient httpClient, HttpRequestMessage request) =>
			SendAsync(httpClient, request, CancellationToken.None);

		public async Task<HttpResponseMessage> SendAsync(HttpClient httpClient, HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			HttpResponseMessage response;
			try
			{
				// Any exception from the transport, including timeouts and cancellation, is passed
				// to ProcessExceptionFunc and the exception it returns is thrown instead.
				response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				throw ProcessExceptionFunc(e);
			}

			if (IsSuccessResponseStatusCodeFunc(request, response))
				return response;

			// The body is released before the mapping, so ResponseStatusToExceptionFunc has only
			// the status line and headers to work with.
			response.Content?.Dispose();

			throw ResponseStatusToExceptionFunc(response);
		}
	}
}
