/*
 * Opens an authenticated vSphere API connection from the stored settings and hands back the
 * service client and service content through out parameters. A connector is built from host,
 * optional port and credentials, then connected and logged in by blocking on its async calls. Any
 * failure is rethrown as a DiagnosticsException whose problem code depends on the exception type,
 * so the out values are assigned only when both calls succeed.
 */
using System;
using System.ServiceModel;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using VimApi;
using VmWareConnector;
using VmWareConnector.Exceptions;
using ConnectOptions = VmWareConnector.Model.ConnectOptions;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public static class VimServiceConnectorAdapter
    {
        /// <summary>
        /// Connects and logs in synchronously, turning each failure into a diagnostic code. The
        /// catch order matters because the general Exception handler must stay last.
        /// </summary>
        public static void ConnectAuthorized(
            VirtualInfrastructureConnectionSettings connectionSettings,
            IComponentLogger logger,
            out VimPortType vimService,
            out ServiceContent serviceContent)
        {
            try
            {
                // Null-conditional access gives a null Port when the address has no port or no
                // value.
                var connectOptions = new ConnectOptions
                {
                    Address = connectionSettings.Address.Host.AsString,
                    Port = (ushort?)connectionSettings.Address.Port?.ValueOrDefault?.AsInt,
                    Username = connectionSettings.CredentialSettings.UserName,
                    Password = connectionSettings.CredentialSettings.Password
                };
                IVimConnector connector = VimConnectorFactory.Create(connectOptions, logger);
                
                // Login needs an established connection, so ConnectAsync must finish first.
                connector.ConnectAsync().GetAwaiter().GetResult();
                connector.LoginAsync().GetAwaiter().GetResult();

                // Both outputs come from the same connector after login, so the returned client is
                // already authenticated.
                vimService = connector.VimPortTypeClient;
                serviceContent = connector.ServiceContent;
            }
            catch (VimSecurityNegotiationException negotiationException)
            {
                // Security negotiation failures map to the unsafe-connection code without a
                // recommendation.
                throw new DiagnosticsException(ProblemCodes.NotSafeConnection, negotiationException);
            }
            catch (FaultException<InvalidLogin> loginException)
            {
                // A rejected login arrives as a fault with InvalidLogin detail and gets a
                // credentials recommendation rather than an address one.
                throw new DiagnosticsException(
                    ProblemCodes.InvalidCredentials,
                    RecommendationCodes.VerifyCredentialsAreCorrect,
                    loginException);
            }
            catch (VimException exception)
            {
                throw new DiagnosticsException(
                    ProblemCodes.NotConnectedToVCenter,
                    RecommendationCodes.VerifyCorrectnessOfVCenterAddress,
                    exception);
            }
            catch (Exception exception)
            {
                // Errors outside these types keep the not-connected code but carry no
                // recommendation.
                throw new DiagnosticsException(ProblemCodes.NotConnectedToVCenter, RecommendationCodes.None, exception);
            }
        }
    }
}
