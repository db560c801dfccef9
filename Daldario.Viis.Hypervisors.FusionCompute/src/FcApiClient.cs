/*
 * Exposes a hypervisor's REST API as typed async calls on sites, hosts, VMs, datastores, switches,
 * port groups, tasks and server leases, plus a single appliance import. Every call goes through
 * one IFcRestHandler, held for the client's lifetime and produced in the private constructor by a
 * replaceable static factory. CreateAsync is the only way to get an instance: it queries the
 * offered API versions, fixes the chosen one on the handler and probes the site list before
 * handing the client out. Single-object reads and deletes share helpers that turn a URN into its
 * object URI, while list calls use the handler's paginated GET with optional scope or location
 * parameters. Dispose passes disposal on to the handler when it is disposable.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.FusionCompute.Extensions;
using Daldario.Viis.Hypervisors.FusionCompute.Interfaces;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;
using Daldario.Viis.Hypervisors.FusionCompute.Models.VmConfig;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Common.Exceptions;
using Daldario.VIIS.Logging;
using System;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    /// <summary>
    /// Instances come only from CreateAsync, because the constructor is private, so a client is
    /// never handed out before its API version is set.
    /// </summary>
    public class FcApiClient :
        IDisposable
    {
        #region Public methods

        /// <summary>
        /// Builds a client ready for use: picks the API version the server offers, fixes it on the
        /// REST handler, then lists sites once so that bad credentials or an unreachable server
        /// fail here rather than on the first real call.
        /// </summary>
        public static async Task<FcApiClient> CreateAsync(ServiceAddress address,
            CredentialSettings credentials,
            IComponentLogger logger)
        {
            // The constructor only wires up the logger and the handler; no request is sent until
            // the version query below.
            var apiClient = new FcApiClient(address, credentials, logger);
            
            // The version query runs through the bare handler; how one version is picked from the
            // list is traced in GetApiVersionAsync.
            var apiVersion = await GetApiVersionAsync(apiClient._restHandler)
                .ConfigureAwait(false);
            
            // This must come before the site probe and every later call, since all of them reuse
            // this handler.
            apiClient._restHandler.SetApiVersion(apiVersion);
            
            // The version query happens before this try block, so a failure there leaves the
            // handler undisposed; only the site probe disposes the client before rethrowing.
            try
            {
                // The result is discarded; only whether the call succeeds matters here.
                await apiClient.GetSitesAsync().ConfigureAwait(false);
            }
            catch
            {
                // Releases the handler, because the caller never receives this instance and could
                // not dispose it.
                apiClient.Dispose();

                // A bare throw keeps the original exception and its stack trace.
                throw;
            }

            return apiClient;
        }

        public async Task<SiteInfoDto[]> GetSitesAsync()
        {
            // 'sites' is a relative path that the handler resolves; the second type argument
            // describes one page of the list, and the items come back as one array.
            return await _restHandler.GetPaginatedAsync<SiteInfoDto, SiteListResultDto>(
                    "sites")
                .ConfigureAwait(false);
        }

        public async Task<VmInfoDto[]> GetVirtualMachinesAsync(SiteUrn siteUrn, HostUrn hostUrn)
        {
            // Lists the site's vms collection and passes the host URN string as the scope query
            // value, which ties the listing to that host.
            return await _restHandler.GetPaginatedAsync<VmInfoDto, VmInfoListResultDto>(
                    siteUrn.ToSubResourceUri("vms"),
                    new Dictionary<string, string> { { "scope", hostUrn.AsString } })
                .ConfigureAwait(false);
        }

        public async Task<VmInfoDto> GetVirtualMachineAsync(VmUrn vmUrn)
        {
            return await GetObject<VmInfoDto>(vmUrn).ConfigureAwait(false);
        }

        public async Task<AsyncOperationResultDto> DeleteVirtualMachineAsync(VmUrn vmUrn)
        {
            // Passes the handler's operation result back unchanged, without waiting on anything it
            // may refer to.
            return await DeleteObject(vmUrn).ConfigureAwait(false);
        }

        public async Task<AsyncOperationResultDto> StartVmAsync(VmUrn vmUrn)
        {
            // Uses the handler overload with no handling mode and no body, unlike StopVmAsync and
            // RestartVmAsync, which pass None explicitly.
            return await _restHandler.PostAsync<AsyncOperationResultDto>(vmUrn.ToActionUri("start"))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// forced maps to mode "force", otherwise "safe"; errors are left to the handler's None
        /// mode rather than converted to exceptions.
        /// </summary>
        public async Task<AsyncOperationResultDto> StopVmAsync(
            VmUrn vmUrn,
            bool forced = false)
        {
            // For example, forced true posts {"mode": "force"} to the VM's stop action URI, and
            // the default posts "safe".
            return await _restHandler.PostAsync<AsyncOperationResultDto>(
                    vmUrn.ToActionUri("stop"),
                    ErrorResponseHandlingMode.None,
                    new Dictionary<string, object>
                    {
                        {
                            "mode", forced
                                ? "force"
                                : "safe"
                        }
                    })
                .ConfigureAwait(false);
        }

        public async Task<AsyncOperationResultDto> RestartVmAsync(
            VmUrn vmUrn,
            bool forced = false)
        {
            // Same body and error handling as StopVmAsync, but sent to the reboot action; forced
            // false posts {"mode": "safe"}.
            return await _restHandler.PostAsync<AsyncOperationResultDto>(
                    vmUrn.ToActionUri("reboot"),
                    ErrorResponseHandlingMode.None,
                    new Dictionary<string, object>
                    {
                        {
                            "mode", forced
                                ? "force"
                                : "safe"
                        }
                    })
                .ConfigureAwait(false);
        }

        public async Task<AsyncOperationResultDto> HibernateVmAsync(VmUrn vmUrn)
        {
            // Sends no body, in the same shape as StartVmAsync.
            return await _restHandler.PostAsync<AsyncOperationResultDto>(
                    vmUrn.ToActionUri("hibernate"))
                .ConfigureAwait(false);
        }

        public async Task<HostInfoDto[]> GetHostsAsync(SiteUrn siteUrn)
        {
            // Hosts are listed per site, with no further filter.
            return await _restHandler.GetPaginatedAsync<HostInfoDto, HostListResultDto>(
                    siteUrn.ToSubResourceUri("hosts"))
                .ConfigureAwait(false);
        }

        public async Task<HostInfoDto> GetHostAsync(HostUrn vmUrn)
        {
            // The object URI is built from the host URN alone, through GetObject.
            return await GetObject<HostInfoDto>(vmUrn).ConfigureAwait(false);
        }

        public async Task<DatastoreInfoDto[]> GetDatastoresAsync(
            SiteUrn siteUrn,
            HostUrn hostUrn)
        {
            // As in the VM listing, the host URN goes into the scope parameter, here under the
            // site's datastores collection.
            return await _restHandler.GetPaginatedAsync<DatastoreInfoDto, DatastoreListResultDto>(
                    siteUrn.ToSubResourceUri("datastores"),
                    new Dictionary<string, string> { { "scope", hostUrn.AsString } })
                .ConfigureAwait(false);
        }

        public async Task<HostStatisticsDto> GetHostStatisticsAsync(HostInfoDto hostInfo)
        {
            // The statistics URI is read from the host DTO rather than built from a URN, so the
            // DTO must come from the server with that field filled.
            return await _restHandler.GetAsync<HostStatisticsDto>(hostInfo.ComputeResourceStatics)
                .ConfigureAwait(false);
        }

        public async Task<DvSwitchInfoDto[]> GetDvSwitchesAsync(
            SiteUrn siteUrn,
            HostUrn hostUrn)
        {
            // Switches are filtered with a location parameter instead of scope, under the path
            // segment 'dvswitchs' as written.
            return await _restHandler.GetPaginatedAsync<DvSwitchInfoDto, DvSwitchListResultDto>(
                    siteUrn.ToSubResourceUri("dvswitchs"),
                    new Dictionary<string, string> { { "location", hostUrn.AsString } })
                .ConfigureAwait(false);
        }

        public async Task<PortGroupInfoDto[]> GetPortGroupsAsync(DvSwitchUrn dvSwitchUrn)
        {
            // Port groups sit under a switch URN, not a site URN, so a switch URN from
            // GetDvSwitchesAsync is needed first.
            return await _restHandler
                .GetPaginatedAsync<PortGroupInfoDto, PortGroupListResultDto>(
                    dvSwitchUrn.ToSubResourceUri("portgroups"))
                .ConfigureAwait(false);
        }

        public async Task<PortGroupInfoDto> GetPortGroupAsync(PortGroupUrn portGroupUrn)
        {
            return await GetObject<PortGroupInfoDto>(portGroupUrn).ConfigureAwait(false);
        }

        public async Task<AsyncOperationResultDto> DeleteNicAsync(NicUrn nicUrn)
        {
            // NIC URNs are converted to their virtual-NIC form before deletion, since the object
            // URI is built from that form.
            return await DeleteObject(nicUrn.ToVirtualNicUrn()).ConfigureAwait(false);
        }

        public async Task<AddObjectResultDto<NicUrn>> AddNicAsync(
            VmUrn vmUrn,
            PortGroupUrn portGroupUrn)
        {
            // Always requests a virtio adapter (virtIo = 1) on the given port group.
            return await _restHandler
                .PostAsync<AddObjectResultDto<NicUrn>>(
                    vmUrn.ToSubResourceUri("virtualNics"),
                    ErrorResponseHandlingMode.None,
                    new Dictionary<string, object>
                    {
                        { "portGroupUrn", portGroupUrn },
                        { "virtIo", 1 }
                    })
                .ConfigureAwait(false);
        }

        public async Task<TaskInfoDto> GetTaskAsync(TaskUrn taskUrn)
        {
            return await GetObject<TaskInfoDto>(taskUrn).ConfigureAwait(false);
        }

        public async Task CancelTaskAsync(TaskUrn taskUrn)
        {
            // Posts with no body and reads no result; the cancel path is built as a sub-resource
            // of the task, not with ToActionUri.
            await _restHandler.PostAsync(taskUrn.ToSubResourceUri("cancel")).ConfigureAwait(false);
        }

        public async Task<ServerLeaseInfoDto> GetServerLeaseAsync(ServerLeaseUrn serverLeaseUrn)
        {
            return await GetObject<ServerLeaseInfoDto>(serverLeaseUrn).ConfigureAwait(false);
        }

        public async Task SetServerLeaseProgressAsync(ServerLeaseUrn serverLeaseUrn, int percentage)
        {
            // Rejects values outside 0..100 before any request is sent.
            if (percentage is < 0 or > 100)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(percentage),
                    $"The value must be in range [0; 100].");
            }

            // For example, 50 produces the body {"percent": 50}, which is sent with PUT to the
            // lease's object URI.
            var data = new Dictionary<string, object>
            {
                ["percent"] = percentage
            };

            await _restHandler.PutAsync(serverLeaseUrn.ToObjectUri(), data)
                .ConfigureAwait(false);
        }

        public async Task CompleteServerLeaseAsync(ServerLeaseUrn serverLeaseUrn)
        {
            // Marks the lease as finished successfully: isAbort false with an empty fault.
            await _restHandler.PostAsync(
                    serverLeaseUrn.ToActionUri("complete"),
                    new Dictionary<string, object>
                    {
                        { "isAbort", false },
                        { "fault", string.Empty }
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Imports the appliance image as a Linux machine bound to the given host, with one thin 30
        /// GB disk, 2048 MB of memory and one NIC per entry in the network list, configured through
        /// guest customization.
        /// </summary>
        public async Task<ImportVmResultDto> ImportVirtualMachineAsync(
            SiteUrn siteUrn,
            HostUrn hostUrn,
            DatastoreUrn datastoreUrn,
            string name,
            Version version,
            DnsServerSettings? dnsServerSettings,
            NetworkListSettings networkListSettings)
        {
            // Sequence numbers are one-based: adapter index 0 gets 1, index 1 gets 2.
            int GetNetworkSequenceNum(int networkAdapterIndex)
            {
                return networkAdapterIndex + 1;
            }

            // Keyed by network, so two entries attached to the same network make ToDictionary
            // throw; each AttachedNetwork must be a FcVirtualNetwork or the cast throws.
            var networkToSequenceNumMapping = networkListSettings
                .NetworkSettingsCollection
                .Select((x, i) => new
                {
                    Network = (FcVirtualNetwork)x.AttachedNetwork,
                    SequenceNum = GetNetworkSequenceNum(i)
                })
                .ToDictionary(
                    x => x.Network,
                    x => x.SequenceNum);

            // Builds one customization entry per network setting, in the collection's order; each
            // entry's sequenceNum is looked up in the mapping above, which has already rejected
            // duplicate networks.
            var nicSpecification = networkListSettings
                .NetworkSettingsCollection
                .Select(
                    x =>
                    {
                        var network = (FcVirtualNetwork)x.AttachedNetwork;

                        // Every NIC is customized for IPv4.
                        var dict = new Dictionary<string, object>
                        {
                            { "ipVersion", 4 },
                            { "sequenceNum", networkToSequenceNumMapping[network] }
                        };

                        // DNS settings are applied to every NIC alike; the alternative server is
                        // sent only when present.
                        if (dnsServerSettings is not null)
                        {
                            dict.Add("setdns", dnsServerSettings.PrefferedServerAddress);

                            if (dnsServerSettings.AlternativeServerAddress is not null)
                            {
                                dict.Add("adddns", dnsServerSettings.AlternativeServerAddress);
                            }
                        }

                        // Both branches that return add dhcpEnabled, so every entry in the
                        // resulting array carries it.
                        switch (x.AddressingType)
                        {
                            case NetworkAddressingType.Dynamic:
                                dict.Add("dhcpEnabled", true);
                                break;
                            case NetworkAddressingType.Static:
                                // Static addressing requires StaticIpAddressSettings to be set; a
                                // null here throws.
                                var staticIpAddressSettings = x.StaticIpAddressSettings!.Value;

                                // Address, mask and gateway are passed on as given; no check on
                                // their values is made here.
                                dict.Add("dhcpEnabled", false);
                                dict.Add("ip", staticIpAddressSettings.Address);
                                dict.Add("netmask", staticIpAddressSettings.Mask);
                                dict.Add("gateway", staticIpAddressSettings.Gateway);
                                break;

                            default:
                                // Any addressing type other than DHCP or static stops the import
                                // before a request is made.
                                throw new UnexpectedEnumValueException(x.AddressingType);
                        }

                        return dict;
                    })
                .ToArray();

            // Only the name, the version-based description, the host, the datastore, the DNS
            // settings and the networks come from the arguments; the rest is fixed. The memory
            // size is computed in bytes as 2048L * 1024 * 1024 = 2147483648, and the long literal
            // keeps that product from overflowing int, whose maximum is 2147483647. It is then
            // converted to megabytes and cast back to int.
            var postData = new Dictionary<string, object>
            {
                { "name", name },
                { "description", KvmDeploymentConstants.BuildSvmTitleUsingVersion(version) },
                {
                    "fileItems", new[]
                    {
                        new FileItemDto
                        {
                            // Device path of the single image file, matching the qcow2 image
                            // format and the svm.qcow2 URL declared below.
                            DeviceId = "qcow2:/disk/vda"
                        }
                    }
                },
                { "imageFormat", "qcow2" },
                { "location", hostUrn },
                {
                    "vmConfig", new Dictionary<string, object>
                    {
                        {
                            "cpu", new CpuConfigDto { Quantity = 1, CoresPerSocket = 2 }
                        },
                        {
                            "memory", new MemoryConfigDto
                            {
                                QuantityMb = (int)MemoryUnitConverter.ConvertBytesToMegabytes(2048L * 1024 *
                                    1024)
                            }
                        },
                        {
                            "disks", new[]
                            {
                                new DiskConfigDto
                                {
                                    // SequenceNum 1 makes this the first and only disk, and it is
                                    // the only place the datastore argument is used. The nics
                                    // entries below are projected from the same network mapping as
                                    // nicSpecification, so each NIC and its customization entry
                                    // refer to the same network.
                                    PciType = "VIRTIO",
                                    SequenceNum = 1,
                                    DatastoreUrn = datastoreUrn,
                                    IsThin = true,
                                    Type = "normal",
                                    QuantityGb = 30
                                }
                            }
                        },
                        {
                            "nics", networkToSequenceNumMapping
                                .SelectFromPairs(
                                    (x, i) => new Dictionary<string, object>
                                    {
                                        { "portGroupUrn", x.PortGroupUrn },
                                        { "virtIo", 1 },
                                        { "sequenceNum", i }
                                    })
                                .ToArray()
                        },
                        {
                            "graphicsCard", new GraphicsCardConfigDto
                            {
                                Size = 4,
                                Type = "cirrus"
                            }
                        },
                        {
                            "properties", new VmPropertiesDto
                            {
                                IsEnableHa = false,
                                VmFaultProcess = "reboot",
                                ReoverByHost = true
                            }
                        }
                    }
                },
                { "url", "svm.qcow2" },
                { "protocol", "server-http" },
                { "autoboot", false },
                { "isTemplate", false },
                { "isBindingHost", true },
                {
                    "vmCustomization", new Dictionary<string, object>
                    {
                        { "isUpdateVmPassword", false },
                        { "osType", "Linux" },
                        { "nicSpecification", nicSpecification },
                    }
                },
                {
                    "osOptions", new VmOsOptionsDto
                    {
                        OsType = "Linux",
                        OsVersion = 1053
                    }
                }
            };

            // The import URI is the site's vms collection with /action/import appended as a string
            // rather than built through ToActionUri; errors are left to the handler's None mode,
            // and the import result is returned as it is.
            return await _restHandler.PostAsync<ImportVmResultDto>(
                    $"{siteUrn.ToSubResourceUri("vms")}/action/import",
                    ErrorResponseHandlingMode.None, postData)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the handler's task without awaiting it, so no ConfigureAwait applies here, and
        /// failures surface when the caller awaits.
        /// </summary>
        public Task<CreatedTaskDto> MountToolsAsync(VmUrn vmUrn)
        {
            // Unlike the other actions, errors here are converted to exceptions by the handler.
            return _restHandler.PostAsync<CreatedTaskDto>($"{vmUrn.ToObjectUri()}/action/installtools",
                ErrorResponseHandlingMode.ConvertErrorToException);
        }

        public Task<CreatedTaskDto> UnmountToolsAsync(VmUrn vmUrn)
        {
            // Same as MountToolsAsync, but against the uninstalltools action.
            return _restHandler.PostAsync<CreatedTaskDto>($"{vmUrn.ToObjectUri()}/action/uninstalltools",
                ErrorResponseHandlingMode.ConvertErrorToException);
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// The handler is disposed only if it implements IDisposable; otherwise this does nothing.
        /// CreateAsync also calls it when the site probe fails.
        /// </summary>
        public void Dispose()
        {
            (_restHandler as IDisposable)?.Dispose();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Picks the API version the client will use from the server's versions listing.
        /// </summary>
        private static async Task<string> GetApiVersionAsync(IFcRestHandler restHandler)
        {
            // Flattens the listing's items to plain version strings; an empty list leaves both
            // branches below with nothing, which ends in the throw from First.
            var versions = (await restHandler.GetAsync<VersionListResultDto>("versions")
                    .ConfigureAwait(false))
                .Items
                .Select(x => x.Version)
                .ToArray();

            // Prefers entries starting with "v" and orders them by the text after the prefix,
            // ordinal-free string order, so "v9" sorts above "v10"; the highest such string wins.
            var vXX = versions
                .Where(x => x.StartsWith("v", StringComparison.Ordinal))
                .OrderByDescending(x => x.Substring(1))
                .FirstOrDefault();

            // A non-null result means at least one entry starts with "v"; for example, [v6, v8,
            // 2.0] yields v8, and 2.0 is ignored.
            if (vXX is not null)
            {
                return vXX;
            }

            // Reached only when no entry starts with "v"; takes the lowest string, and First
            // throws when the server returns no versions at all.
            return versions
                .OrderBy(x => x)
                .First();
        }

        /// <summary>
        /// Shared by every single-object read: the URN alone decides the URI, and the handler
        /// deserializes the response to T.
        /// </summary>
        private async Task<T> GetObject<T>(Urn urn)
        {
            return await _restHandler.GetAsync<T>(urn.ToObjectUri()).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared by VM and NIC deletion; it returns the handler's operation result without
        /// inspecting it.
        /// </summary>
        private async Task<AsyncOperationResultDto> DeleteObject(Urn urn)
        {
            return await _restHandler
                .DeleteAsync<AsyncOperationResultDto>(urn.ToObjectUri())
                .ConfigureAwait(false);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The child logger is created first because the handler factory receives it; no request is
        /// made here.
        /// </summary>
        private FcApiClient(ServiceAddress address, CredentialSettings credentials, IComponentLogger parentLogger)
        {
            Logger = parentLogger.CreateChildLogger(typeof(FcApiClient));
            // The static factory is read at this moment, so replacing it affects only clients
            // created afterwards.
            _restHandler = FcRestHandlerFactory(address, credentials, Logger);
        }
        #endregion

        #region Public properties

        /// <summary>
        /// A child of the caller's logger, typed to FcApiClient; it is also the logger the handler
        /// receives.
        /// </summary>
        public IComponentLogger Logger { get; }
        #endregion

        #region Private fields

        /// <summary>
        /// Set once in the constructor and shared by every call; CreateAsync fixes its API version
        /// before the client is returned.
        /// </summary>
        private readonly IFcRestHandler _restHandler;
        #endregion

        #region Internal fields

        /// <summary>
        /// Static and replaceable so another IFcRestHandler can be supplied; the constructor always
        /// reads it at creation time.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        internal static Func<ServiceAddress, CredentialSettings, IComponentLogger, IFcRestHandler>
            FcRestHandlerFactory = (address, creds, logger) => new FcRestHandler(
                address,
                creds,
                logger);
        #endregion
    }
}
