/*
 * Logs into a Xen server over XML-RPC, with HTTPS as the default port. If the given address
 * belongs to a secondary pool member, it retries against the primary address reported in the
 * failure. Connect must succeed before OriginalHost, OriginalHostReference or IsPool are read,
 * because each of them throws InvalidOperationException while CoreSession is null. Connect also
 * records the session uuid and the resolved IP of the address the caller gave, and that IP is
 * later used to find this host among the pool's hosts. Connection errors are mapped to
 * DiagnosticsException codes, and Disconnect always clears CoreSession even if logout fails.
 */
using System;
using System.Linq;
using System.Net;
using CertificateHelper;
using CookComputing.XmlRpc;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Xen.Extensions;
using Daldario.Viis.Infrastructures.Model;
using XenAPI;
using ILogger = Daldario.VIIS.Logging.IComponentLogger;

namespace Daldario.Viis.Hypervisors.Xen
{
    public class XenSession : IDisposable
    {
        /// <summary>
        /// Holds the IP of the address passed to Connect, even after a redirect to the primary, so
        /// OriginalHost refers to the host the caller named.
        /// </summary>
        private string _originalHostIpAddress;
        private readonly ILogger _logger;

        /// <summary>
        /// Passed to EnsureIsExplicit for the caller's address and for a redirect target.
        /// </summary>
        private static ServicePort DefaultPort => ServicePort.HttpsPort;

        public XenSession(ILogger logger)
        {
            _logger = logger.CreateChildLogger(GetType());
        }

        public Session CoreSession { get; private set; }
        
        public string Id { get; private set; }

        public Host OriginalHost
        {
            get
            {
                ThrowIfNotConnected();
                // Each read makes two server calls, one to find the reference and one to fetch the
                // record, so the result is never cached.
                return Host.get_record(CoreSession, OriginalHostReference);
            }
        }

        public XenRef<Host> OriginalHostReference
        {
            get
            {
                ThrowIfNotConnected();
                
                // Every host record is scanned, and the host address must equal the stored IP
                // string exactly. When nothing matches, FirstOrDefault returns a default pair
                // whose Key is null, which leads to the error below.
                var hostRef = Host.get_all_records(CoreSession)
                    .FirstOrDefault(referenceToHostPair =>
                        referenceToHostPair.Value.address == _originalHostIpAddress).Key;
                
                if (hostRef is null)
                {
                    throw new DiagnosticsException(ProblemCodes.XenCannotFindOriginalHost, 
                        new Exception($"Failed to find {_originalHostIpAddress} in Xen hosts"));
                }

                return hostRef;
            }
        }

        public void Connect(ServiceAddress address, string userName, string password)
        {
            var explicitServerAddress = address.EnsureIsExplicit(DefaultPort);
            var session = CreateXenSession(explicitServerAddress);
            
            _logger.Debug($"Connecting to {explicitServerAddress} as user {userName}");
            
            try
            {
                session.login_with_password(userName, password, API_Version.API_1_3);
                // CoreSession is assigned only after login succeeds, so a failed login leaves the
                // previous value in place.
                CoreSession = session;

                // IsPool makes live server calls here, so this log line itself depends on the new
                // session.
                _logger.Debug(IsPool
                    ? "Xen connection was successfully established to primary server in pool"
                    : "Xen connection was successfully established to single standalone server");
            }
            catch (Failure failure) when (failure.IsCausedByConnectionToSecondaryHost())
            {
                _logger.Warn($"Specified address {explicitServerAddress} is the one of secondary servers in pool");
                // For a secondary-host failure, the second description entry is taken as the
                // primary's address and given the default port if it has none.
                var primaryServerAddress = ServiceAddress.Create(failure.ErrorDescription[1])
                    .EnsureIsExplicit(DefaultPort);
                ConnectToPrimaryServer(primaryServerAddress, userName, password);
            }
            catch (Exception e)
            {
                // A Failure rejected by the filter above is caught here and goes through the same
                // mapping as web and XML-RPC errors.
                throw ToDiagnosticsException(e);
            }

            // Id is taken from CoreSession, so after a redirect it comes from the primary's session.
            Id = CoreSession.uuid;
            // Only the first resolved address is kept, and First throws if resolution returns
            // none. A literal IP string resolves to itself.
            _originalHostIpAddress = Dns.GetHostAddresses(address.Host.AsString).First().ToString();
        }

        /// <summary>
        /// Logout errors are only logged, and CoreSession is cleared in every case, so a failed
        /// logout still leaves the object disconnected.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                CoreSession?.logout();
            }
            catch (Exception e)
            {
                _logger.Error("CoreSession?.logout() has failed.");
                _logger.Error(e.ToString());
            }
            
            CoreSession = null;
        }
        
        public void Dispose() => Disconnect();
        
        private void ConnectToPrimaryServer(ExplicitServiceAddress primaryServerAddress, string userName, string password)
        {
            try
            {
                _logger.Warn($"Trying to connect to primary server with address: {primaryServerAddress}");
                var session = CreateXenSession(primaryServerAddress);
                session.login_with_password(userName, password, API_Version.API_1_3);
                CoreSession = session;
                _logger.Debug($"Xen connection to primary server with address {primaryServerAddress} was successfully established");
            }
            catch (Exception e)
            {
                // Any login failure against the primary is mapped first and then wrapped together
                // with the primary address, which tells it apart from a direct connection failure.
                throw new XenConnectionToPrimaryServerException(primaryServerAddress.AsString, ToDiagnosticsException(e));
            }
        }

        private bool IsPool
        {
            get
            {
                ThrowIfNotConnected();
                // A standalone host reports pool as false and has only one host record, so either
                // a true pool flag or more than one host counts as a pool.
                return CoreSession.pool || Host.get_all(CoreSession).Count > 1;
            }
        }
        
        private void ThrowIfNotConnected()
        {
            ThrowHelper.CheckNotNull(CoreSession,
                new InvalidOperationException("Xen session has been not initialized correctly"));
        }

        private static Session CreateXenSession(ExplicitServiceAddress address)
        {
            // Certificate checks for the XML-RPC connection are delegated to
            // HttpClientHandlerFactory.ValidateCallback.
            return new Session(address.HostAddress.AsString, address.Port.AsInt)
            {
                RemoteCertificateValidationCallback = HttpClientHandlerFactory.ValidateCallback
            };
        }

        private static Exception ToDiagnosticsException(Exception e)
        {
            // The cases are tried in order. An ill-formed XML-RPC reply is reported with the
            // wrong-login recommendation, and any exception that matches no case is returned
            // unchanged.
            return e switch
            {
                WebException webException => new DiagnosticsException(ProblemCodes.FailedConnection,
                    RecommendationCodes.IncorrectIpOrUnavailableMachine, webException),
                XmlRpcIllFormedXmlException xmlRpcException => new DiagnosticsException(ProblemCodes.FailedConnection,
                    RecommendationCodes.XenIncorrectLoginOrPassword, xmlRpcException),
                XmlRpcServerException xmlRpcServerException => new DiagnosticsException(ProblemCodes.FailedConnection,
                    xmlRpcServerException),
                Failure xenFailure when xenFailure.IsCausedByFailedSessionAuthentication() => 
                    new DiagnosticsException(ProblemCodes.XenIncorrectLoginOrPassword, 
                        RecommendationCodes.XenIncorrectLoginOrPassword, xenFailure),
                _ => e
            };
        }
    }
}
