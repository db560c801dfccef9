/*
 * Runs one polling pass while the loop's status is Connected. It fetches changes from the service
 * and appends them to the cache that the connecting action built. It shares the Infrastructure
 * model with that action, and the loop picks between the two by the model's Status.
 */
using System;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;

namespace Daldario.Virtualization.Core
{
    /// <summary>
    /// Polls for changes every UpdatePeriod and applies them to the cache.
    /// </summary>
    internal class GetUpdatesInfrastructureAction : InfrastructureAction
    {
        public GetUpdatesInfrastructureAction(Infrastructure infrastructure,  IComponentLogger parentLogger) 
            : base(infrastructure, parentLogger.CreateChildLogger(typeof(GetUpdatesInfrastructureAction)))
        {
            // Read once here. Process builds a new action each time the loop starts, so a changed
            // UpdatePeriod takes effect only on the next start.
            DelayPeriod = infrastructure.UpdatePeriod;
        }
        
        public override bool Process(IVirtualizationServiceFacade service, ref InventoryUpdatesCache cache)
        {
            try
            {
                // Errors are logged and kept on the model as ConnectionError, but they never
                // escape to the loop.
                ProcessImpl(service, ref cache);
            }
            catch (VirtualizationServiceFacadeException e)
            {
                Logger.Warn(e, $"Error when connecting to infrastructure {Infrastructure}");
                Infrastructure.ConnectionError = e.Error;
            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Unknown error when connecting to infrastructure {Infrastructure}");
                Infrastructure.ConnectionError = ConnectionError.ServerError;
            }

            // True even after a failure, so the loop waits DelayPeriod before the connecting
            // action retries.
            return true;
        }

        private void ProcessImpl(IVirtualizationServiceFacade service, ref InventoryUpdatesCache cache)
        {
            Logger.Trace($"Start GetUpdatesInfrastructure process {Infrastructure}");

            try
            {
                var updates = service.GetUpdates();
                // The cache is not null here, because the connecting action assigns it before
                // setting Connected.
                cache.AddUpdates(updates);
                Logger.Trace($"Updates received {Infrastructure}");
            }
            catch
            {
                // Any failure, including one in the cache, drops the status back to Connecting so
                // the next pass reconnects and rebuilds the cache.
                Infrastructure.Status = ConnectionStatus.Connecting;
                throw;
            }
            finally
            {
                Logger.Trace($"Stop GetUpdatesInfrastructure process {Infrastructure}");
            }
        }
    }
}
