/*
 * Wraps one connection attempt to the address in the connection settings with debug logging and
 * the caller's exception handlers. The address is put in a single-element array so that
 * ExceptionSafeHandler.ForEach can drive it. The last delegate given to ForEach throws
 * ConnectionFailedException.
 */
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using System;
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Deployment
{
    public static class ConnectionHelper
    {
        public static TResult CreateConnection<TResult>(
            VirtualInfrastructureConnectionSettings connectionSettings,
            Func<ServiceAddress, TResult> connectionLogic,
            IList<IExceptionHandler> exceptionHandlers,
            IComponentLogger logger)
        {
            return ExceptionSafeHandler.ForEach(
                new[] { connectionSettings.Address },
                (ServiceAddress serverAddress) =>
                {
                    // Only the address and user name are logged. Asterisks stand in for the
                    // password, which is never written.
                    logger.Debug(
                        $"Trying connect with parameters: ({serverAddress},{connectionSettings.CredentialSettings.UserName},****)..");
                    // The connection object from connectionLogic is returned unchanged.
                    var connection = connectionLogic(serverAddress);
                    logger.Debug("Connection has been successfully established.");
                    return connection;
                },
                exceptionHandlers,
                () => throw new ConnectionFailedException("Connection with remote server could not be established."));
        }
    }
}
