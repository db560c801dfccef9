/*
 * Adapts a FusionCompute API client to the IVirtualizationServiceFacade contract. Connect builds a
 * synthetic root object and creates the client. GetInventoryObjects walks sites, hosts and virtual
 * machines into a flat list linked by ParentId, and GetUpdates passes that list to an updates
 * handler. Client calls are made synchronously by blocking on their tasks, and inventory calls
 * throw unless Connect has succeeded. Client errors are turned into
 * VirtualizationServiceFacadeException with a ConnectionError category, while failures for one
 * site's hosts or one host are logged and skipped so the rest of the inventory is still returned.
 */
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.FusionCompute;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Huawei.Dto.Urn;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using Common;

namespace Daldario.Virtualization.Huawei
{
    /// <summary>
    /// Implementation of the <see cref="IVirtualizationServiceFacade"/>,
    /// gets data from Huawei FusionCompute.
    /// </summary>
    public sealed class FusionComputeServiceFacade : IVirtualizationServiceFacade
    {
        /// <summary>
        /// Set only at the end of a successful Connect and cleared by Disconnect;
        /// ThrowIfNotConnected checks it.
        /// </summary>
        private bool _isConnected;

        private InventoryObject? _rootObject;
        private IFcApiClient? _fcApiClient;

        /// <summary>
        /// Null until Connect reads it from the client; Disconnect does not clear it, so
        /// ServiceInfo keeps the last version read.
        /// </summary>
        private string? _version = null;

        /// <summary>
        /// Created once per facade and seeded from the first inventory; Disconnect does not reset
        /// it.
        /// </summary>
        private readonly InventoryUpdatesHandler _inventoryUpdatesHandler;
        private readonly IComponentLogger _logger;

        public FusionComputeServiceFacade(IComponentLogger parentLogger)
        {
            _inventoryUpdatesHandler = new InventoryUpdatesHandler();

            _logger = parentLogger.CreateChildLogger(GetType());
        }

        public VirtualizationServiceInfo ServiceInfo => new VirtualizationServiceInfo
        {
            Name = @"Huawei FusionCompute",
            Version = _version
        };

        public void Connect(
            ServiceAddress address,
            string username,
            string password)
        {
            HandleExceptions(() =>
            {
                // The root has a fixed Id and carries the service address; every host points to it
                // through ParentId.
                _rootObject = new InventoryObject
                {
                    Id = "fusion_compute_root",
                    Type = InventoryObjectType.Root,
                    Properties =
                    {
                        [PropertyKey.Address] = address.ToString()
                    }
                };

                // Blocks on the asynchronous factory; an FcException with a credential, lock or
                // permission code becomes AccessDenied in HandleExceptions.
                _fcApiClient = FcApiClient.ClientFactory.Invoke(address, username, password, _logger).GetAwaiter().GetResult();
                _version = _fcApiClient.GetApiVersion();

                _isConnected = true;
            });
        }

        /// <summary>
        /// The null check lets this run before Connect or twice without touching a disposed client.
        /// </summary>
        public void Disconnect()
        {
            _rootObject = null;
            if (_fcApiClient != null)
            {
                _fcApiClient.Dispose();
                _fcApiClient = null;
            }

            _isConnected = false;
        }

        public IReadOnlyCollection<InventoryObject> GetInventoryObjects()
        {
            ThrowIfNotConnected();

            return HandleExceptions(() =>
            {
                // The root goes first, before the hosts that reference it.
                var result = new List<InventoryObject> { _rootObject! };

                foreach (var site in _fcApiClient!.GetSitesAsync().GetAwaiter().GetResult())
                {
                    // A site whose status is anything but "normal" is left out with a warning,
                    // together with its hosts and virtual machines.
                    if (site.Status != @"normal")
                    {
                        _logger.Warn($"Site '{site.Name}' has status '{site.Status}', skipped.");
                        continue;
                    }

                    Dto.HostInfoDto[] hosts;
                    // A failure listing one site's hosts skips only that site; a failure of
                    // GetSitesAsync itself is not caught here and reaches HandleExceptions.
                    try
                    {
                        hosts = _fcApiClient.GetHostsAsync(site.Urn).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Failed to get hosts for site: '{site.Urn}'");
                        continue;
                    }

                    foreach (var host in hosts)
                    {
                        try
                        {
                            // The host is added before its virtual machines are fetched, so if the
                            // VM request throws, the host stays in the result without its VMs.
                            AddHostAndVirtualMachines(result, host, site.Urn);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, $"Failed to process host: '{host.Uuid}'");
                        }
                    }
                }

                return result;
            });
        }

        public IReadOnlyCollection<Update> GetUpdates()
        {
            ThrowIfNotConnected();

            var inventory = GetInventoryObjects();
            // The first call seeds the handler with the current inventory before asking it for
            // updates; later calls pass each newly built inventory straight to the handler.
            if (!_inventoryUpdatesHandler.IsInitialized)
            {
                _inventoryUpdatesHandler.Initialize(inventory);
                _logger.Trace($"{nameof(InventoryUpdatesHandler)} initialized");
            }

            return _inventoryUpdatesHandler.GetUpdates(inventory);
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Throws a plain Exception, and callers invoke it outside HandleExceptions, so it is not
        /// wrapped in VirtualizationServiceFacadeException.
        /// </summary>
        private void ThrowIfNotConnected()
        {
            if (!_isConnected)
            {
                throw new Exception($"{nameof(FusionComputeServiceFacade)} is not connected");
            }
        }

        /// <summary>
        /// Makes one request for the host's details, used for the core count, and one for the VMs
        /// of that host within the site; the host's Uuid becomes its inventory Id and the ParentId
        /// of its VMs.
        /// </summary>
        private void AddHostAndVirtualMachines(List<InventoryObject> inventory, Dto.HostInfoDto host, SiteUrn siteUrn)
        {
            var hostDetails = _fcApiClient!.GetHostAsync(host.Urn).GetAwaiter().GetResult();

            var inventoryObject = new InventoryObject
            {
                Id = host.Uuid,
                Type = InventoryObjectType.Host,
                ParentId = _rootObject!.Id,
                Properties =
                {
                    [PropertyKey.Address] = host.Ip,
                    [PropertyKey.NumberOfCores] = hostDetails.CpuRealCores.GetPositiveValueOrDefault(defaultValue: 1).ToString(),
                    [PropertyKey.NumberOfProcessors] = host.PhysicalCpuQuantity.GetPositiveValueOrDefault(defaultValue: 1).ToString()
                }
            };

            inventory.Add(inventoryObject);

            // GetVirtualMachine returns null for templates, and the Where removes them before
            // AddRange.
            var vms = _fcApiClient.GetVirtualMachinesAsync(siteUrn, host.Urn).GetAwaiter().GetResult()
                .Select(x => GetVirtualMachine(x, host.Uuid))
                .Where(x => x != null);

            inventory.AddRange(vms!);
        }

        private InventoryObject? GetVirtualMachine(Dto.VmInfoDto vm, string hostId)
        {
            if (vm.IsTemplate)
            {
                return null;
            }

            // The VM's Uuid string serves as both its inventory Id and its Uuid property.
            var id = vm.Uuid.ToString();

            return new InventoryObject
            {
                Id = id,
                Type = InventoryObjectType.VirtualMachine,
                ParentId = hostId,
                Properties =
                {
                    [PropertyKey.Uuid] = id,
                    [PropertyKey.Name] = vm.Name
                }
            };
        }

        /// <summary>
        /// The filters are tried in order. The three known FcException codes map to AccessDenied,
        /// an HttpRequestException caused by TLS authentication maps to InvalidCertificate, and one
        /// caused by a socket error maps to NetworkError. Anything else maps to ServerError,
        /// including other FcException codes and a VirtualizationServiceFacadeException thrown
        /// inside func.
        /// </summary>
        private T HandleExceptions<T>(Func<T> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (FcException ex) when (ex.Code == KnownErrorCodes.InvalidCredentials)
            {
                _logger.Warn("Invalid credentials");
                throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, ex);
            }
            catch (FcException ex) when (ex.Code == KnownErrorCodes.AccountIsLocked)
            {
                _logger.Warn("The account is temporarily locked");
                throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, ex);
            }
            catch (FcException ex) when (ex.Code == KnownErrorCodes.InsufficientPermissions)
            {
                _logger.Warn("Insufficient permissions");
                throw new VirtualizationServiceFacadeException(ConnectionError.AccessDenied, ex);
            }
            catch (HttpRequestException ex) when (ex.InnerException is AuthenticationException)
            {
                throw new VirtualizationServiceFacadeException(ConnectionError.InvalidCertificate, ex);
            }
            catch (HttpRequestException ex) when (ex.InnerException is SocketException)
            {
                throw new VirtualizationServiceFacadeException(ConnectionError.NetworkError, ex);
            }
            catch (Exception ex)
            {
                throw new VirtualizationServiceFacadeException(ConnectionError.ServerError, ex);
            }
        }

        private void HandleExceptions(Action action)
        {
            // Lets void work reuse the same mapping; the returned 0 is discarded.
            HandleExceptions(() =>
            {
                action.Invoke();
                return 0;
            });
        }
    }
}
