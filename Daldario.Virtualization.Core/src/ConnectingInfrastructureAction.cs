/*
 * Runs the connecting step of the loop. It connects the service, builds a new inventory cache from
 * the service's full object list, and marks the shared infrastructure Connected, which moves the
 * loop on to updates. Failures are recorded in ConnectionError, and Process returns true so the
 * loop waits the reconnect interval and tries again. The exception is repeated access-denied
 * errors on Xen platforms: these set Disconnected and return false, which ends the loop.
 */
using System;
using Configuration;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.OpenStack;
using Daldario.Virtualization.Xen;

namespace Daldario.Virtualization.Core
{
    internal class ConnectingInfrastructureAction : InfrastructureAction
    {
        private readonly IConfigDataProvider _configDataProvider;
        /// <summary>
        /// Counts consecutive Xen access-denied failures. Any successful connect resets it to zero.
        /// </summary>
        private int _accessDeniedReconnectionAttempts;

        public ConnectingInfrastructureAction(Infrastructure infrastructure, IConfigDataProvider configDataProvider,
                                              IComponentLogger parentLogger)
            : base(infrastructure, parentLogger.CreateChildLogger(typeof(ConnectingInfrastructureAction)))
        {
            _configDataProvider = configDataProvider;
            // The loop waits this long between attempts. It also waits this long after a
            // successful connect before its next pass.
            DelayPeriod = _configDataProvider.Behaviours.InfrastructuresReconnectInterval;
        }

        public override bool Process(IVirtualizationServiceFacade service, ref InventoryUpdatesCache cache)
        {
            try
            {
                ProcessImpl(service, ref cache);
                // Reached only when ProcessImpl completes without throwing.
                _accessDeniedReconnectionAttempts = 0;
            }
            catch (VirtualizationServiceFacadeException e)
            {
                Logger.Warn(e, $"Error when connecting to infrastructure: {Infrastructure}");

                // The Xen exception carries the primary server address, which is stored as the
                // connection details.
                if (e is XenConnectionToPrimaryServerException xenConnectionEx)
                {
                    var xenConnectionDetails = new XenConnectionDetails
                    {
                        PrimaryServerAddress = xenConnectionEx.PrimaryServerAddress
                    };

                    Infrastructure.ConnectionDetails = xenConnectionDetails;
                }

                Infrastructure.ConnectionError = e.Error;

                if (Infrastructure.ConnectionError == ConnectionError.AccessDenied && Infrastructure.Type.IsXenPlatform())
                {
                    // The post-increment compares the old count. First failure: 0 > 1 is false and
                    // the count becomes 1. Second: 1 > 1 is false and the count becomes 2. Third:
                    // 2 > 1 is true, so the status becomes Disconnected and the loop stops.
                    if (_accessDeniedReconnectionAttempts++ > 1)
                    {
                        Infrastructure.Status = ConnectionStatus.Disconnected;
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Warn(e, $"Unknown error when connecting to infrastructure: {Infrastructure}");
                // Any other exception, including a failed settings cast, is recorded as
                // ServerError and retried with no attempt limit.
                Infrastructure.ConnectionError = ConnectionError.ServerError;
            }
            
            // Also returned after success, so the loop waits DelayPeriod before its next pass
            // picks the action for Connected.
            return true;
        }

        private void ProcessImpl(IVirtualizationServiceFacade service, ref InventoryUpdatesCache cache)
        {
            Logger.Trace($"Start ConnectingInfrastructure process {Infrastructure}");

            try
            {
                var username = Infrastructure.Account.Name;
                var password = Infrastructure.Account.Password;

                // OpenStack connections also need the domain and the platform-specific settings.
                // Other services connect with address and account only.
                if (service is IOpenStackServiceFacade openStackService)
                {
                    openStackService.Connect(Infrastructure.Address, (OpenStackSpecificSettings) Infrastructure.SpecificSettings, Infrastructure.Account.Domain, username, password);

                    Infrastructure.ConnectionDetails = new OpenStackConnectionDetails(openStackService.GetConnectionStatus(), OpenStackServiceFacade.ServicesToConnect, Logger);
                }
                else
                {
                    service.Connect(Infrastructure.Address, username, password);
                }

                var inventoryObjects = service.GetInventoryObjects();
                // The cache is replaced only after the inventory has been fetched. If connecting
                // or fetching throws, the existing cache is left as it was.
                cache = new InventoryUpdatesCache(Infrastructure.Id, inventoryObjects, _configDataProvider.Behaviours.InventoryUpdatesCacheMaxValue, Logger);
                Infrastructure.ConnectionError = ConnectionError.NoError;
                // This status change makes the loop switch to the updates action on its next pass.
                Infrastructure.Status = ConnectionStatus.Connected;

                Infrastructure.Name = service.ServiceInfo.Name;
                Infrastructure.Version = service.ServiceInfo.Version;
                Infrastructure.Edition = service.ServiceInfo.OsEdition;

                Logger.Trace($"Connected to infrastructure {Infrastructure}");
            }
            finally
            {
                Logger.Trace($"Stop ConnectingInfrastructure process {Infrastructure}");
            }
        }
    }
}
