/*
 * Base for clients that call a project's services with an existing session cookie. Errors are
 * recorded in LastError rather than thrown during construction: a failed certificate check sets
 * it, and each call wrapped in InvokeAndProcessError clears it on success or replaces it on
 * failure. The failure is stored and thrown as an OpenstackException. UploadAsync streams content
 * with a PUT.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CertificateHelper.Interfaces;
using Daldario.VIIS.Logging;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Exceptions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;
using CommonExceptions = OpenstackClient.Exceptions;

namespace OpenstackClient.Client
{
	public class ProjectServicesClientBase : ServiceClientBase
	{
		public ProjectDetails ProjectDetails { get; }
		public Exception LastError { get; private set; }

		public ProjectServicesClientBase(Uri address, string apiVersion, string regionId, string sessionCookie,
			ProjectDetails projectDetails, ICertificateValidator certificateValidator,
			IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory,
			IComponentLogger logger) : base(address, apiVersion, regionId,
			sessionCookie, settingsProvider, httpExtensionsFactory, logger)
		{
			ProjectDetails = projectDetails;
			// A bad certificate does not stop construction; it only leaves LastError set.
			CheckServiceCertificate(certificateValidator, address);
		}

		protected async Task UploadAsync(CancellationToken cancellationToken, Stream contentStream, string requestUri)
		{
			using (var httpClient = CreateHttpClient(Array.Empty<DelegatingHandler>()))
			{
				UpdateSessionCookie_NoLock(httpClient, SessionCookie);
				// The long timeout lets large streamed uploads finish; the stream is read as it is
				// sent.
				httpClient.Timeout = TimeSpan.FromMinutes(60);

				using (var request = new HttpRequestMessage(HttpMethod.Put, requestUri)
				       {
					       Content = new StreamContent(contentStream)
					       {
						       Headers = {ContentType = new MediaTypeHeaderValue("application/octet-stream")}
					       }
				       })
				{
					await SendRequestAsync(httpClient, request, cancellationToken).ConfigureAwait(false);
				}
			}
		}

		protected async Task InvokeAndProcessError(Func<Task> action)
		{
			try
			{
				await action().ConfigureAwait(false);
				// A successful call clears any earlier error, including one from the certificate
				// check.
				LastError = null;
			}
			catch (Exception e)
			{
				throw HandleError(e);
			}
		}

		protected async Task<T> InvokeAndProcessError<T>(Func<Task<T>> action)
		{
			try
			{
				var result = await action().ConfigureAwait(false);
				LastError = null;
				return result;
			}
			catch (Exception e)
			{
				throw HandleError(e);
			}
		}

		private void CheckServiceCertificate(ICertificateValidator certificateValidator, Uri address)
		{
			try
			{
				// Plain http addresses are never checked, so LastError stays as it was.
				if (address.Scheme != Uri.UriSchemeHttps)
					return;

				var certificateValidationInfo = certificateValidator.GetCertificateValidationInfo(address);
				if (!certificateValidator.ValidateCertificate(address, certificateValidationInfo))
					LastError = new OpenstackCertificateException($"Certificate for service {address} is invalid");
			}
			catch (Exception e)
			{
				LastError = new OpenstackConnectionException($"Check certificate for service {address} failed", e);
			}
		}

		private Exception HandleError(Exception exception)
		{
			Logger.Error($"Request failed in client with error: {exception}");
			lock (Lock)
			{
				// Errors that are not already an OpenstackException are wrapped, and the same
				// object is both stored and returned for throwing.
				LastError = exception as OpenstackException ?? new OpenstackException(exception);
				return LastError;
			}
		}
	}
}
