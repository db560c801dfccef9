/*
 * Turns any failure of a Nutanix call into a VirtualizationServiceFacadeException carrying a
 * ConnectionError code, so callers catch one exception type.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;

namespace Daldario.Virtualization.Nutanix
{
    public partial class NutanixServiceFacade
    {
        /// <summary>
        /// Wraps failures into <see cref="VirtualizationServiceFacadeException"/>: rejected credentials
        /// or rights, an untrusted certificate, an unreachable server, anything else as a server error.
        /// </summary>
        private T HandleExceptions<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (VirtualizationServiceFacadeException)
            {
                // Already wrapped, so it is rethrown as is and its code is not replaced by
                // ServerError in the last catch.
                throw;
            }
            catch (HttpStatusCodeException ex) when (ex.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                _logger.Warn("Invalid credentials or insufficient permissions");
                throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, ex);
            }
            catch (HttpRequestException ex) when (ex.InnerException is AuthenticationException)
            {
                // A TLS handshake failure reaches HttpClient as an HttpRequestException that wraps
                // an AuthenticationException; this case maps it to InvalidCertificate.
                throw new VirtualizationServiceFacadeException(ConnectionError.InvalidCertificate, ex);
            }
            catch (HttpRequestException ex) when (ex.StatusCode == null)
            {
                // No status code means no HTTP response came back, for example a refused
                // connection. This check must come after the certificate case, which also has no
                // status.
                throw new VirtualizationServiceFacadeException(ConnectionError.NetworkError, ex);
            }
            catch (Exception ex)
            {
                throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, ex);
            }
        }
    }
}
