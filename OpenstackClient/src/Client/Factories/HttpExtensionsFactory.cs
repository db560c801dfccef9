/*
 * Builds the shared HTTP handler chain: an inner handler from CertificateHelper wrapped in a
 * LoggingMessageHandler that gets the caller's logger and an OpenstackSensitiveDataRemover.
 */
using System;
using System.Net.Http;
using Daldario.VIIS.Logging;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Utils;
using HttpUtilities;

namespace OpenstackClient.Client.Factories
{
    public class HttpExtensionsFactory : IHttpExtensionsFactory
    {
        public HttpMessageHandler GetBaseMessageHandler(IComponentLogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            // A new inner handler is created on every call, so callers never share one.
            var baseHandler = CertificateHelper.HttpClientHandlerFactory.Create();
            return new LoggingMessageHandler(logger, new OpenstackSensitiveDataRemover(), baseHandler);
        }
    }
}
