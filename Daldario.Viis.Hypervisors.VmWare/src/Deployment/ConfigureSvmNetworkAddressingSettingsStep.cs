/*
 * Turns the network list settings, plus optional DNS server settings, into a vCenter guest
 * customization spec and starts a CustomizeVM task on the VM returned by the injected factory. Run
 * does nothing and returns an already completed job when no network list settings exist. Each
 * network adapter setting becomes one adapter mapping, in the same order, with either DHCP or
 * fixed addressing. The spec uses Linux preparation with an empty domain and the VM name as host
 * name, and the returned job follows the vCenter task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
using JetBrains.Annotations;

namespace Daldario.Viis.Hypervisors.VmWare.Deployment;

[UsedImplicitly]
public class ConfigureSvmNetworkAddressingSettingsStep : IDeployStep
{
    /// <summary>
    /// The factory is invoked only after the network settings check passes, so no VM is fetched
    /// when the step has no work.
    /// </summary>
    private readonly Func<VirtualMachine> _getPoweredOffVirtualMachine;

    public ConfigureSvmNetworkAddressingSettingsStep(
        Func<VirtualMachine> getPoweredOffVirtualMachine)
    {
        _getPoweredOffVirtualMachine = getPoweredOffVirtualMachine;
    }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        if (!settingsProvider.AreSettingsPresent<NetworkListSettings>())
        {
            return new CompletedJob();
        }

        // DNS settings are optional at this point; whether an adapter needs them depends on its
        // addressing type.
        var networkAdapterSettingsMapping =
            CreateNetworkAdapterSettingsMapping(
                settingsProvider.GetSettings<NetworkListSettings>().NetworkSettingsCollection,
                settingsProvider.GetMaybeSettings<DnsServerSettings>());

        return ApplyNetworkAdaptersSettings(
            _getPoweredOffVirtualMachine.Invoke(),
            networkAdapterSettingsMapping);
    }

    public string Name => "Network Addressing settings configuration";

    private static IJob ApplyNetworkAdaptersSettings(
        VirtualMachine poweredOffVirtualMachine,
        VimApi.CustomizationAdapterMapping[] networkAdapterSettingsMapping)
    {
        var vcenterSession = poweredOffVirtualMachine.Session;

        // The call is waited on synchronously and only yields a task reference; the customization
        // itself runs inside vCenter and is followed through the job built below.
        var customizeVmTaskReference = vcenterSession
            .Service
            .CustomizeVM_TaskAsync(
                poweredOffVirtualMachine.ManagedObjectReference,
                new VimApi.CustomizationSpec
                {
                    identity = new VimApi.CustomizationLinuxPrep
                    {
                        domain = string.Empty,
                        hostName = new VimApi.CustomizationVirtualMachineName()
                    },
                    globalIPSettings = new VimApi.CustomizationGlobalIPSettings(),
                    nicSettingMap = networkAdapterSettingsMapping
                })
            .GetResult();

        return VmWareTask.Create(vcenterSession, customizeVmTaskReference);
    }

    /// <summary>
    /// No MAC address is set on the mappings, so the entries are told apart only by their position
    /// in the array, which follows the order of the settings collection.
    /// </summary>
    private static VimApi.CustomizationAdapterMapping[] CreateNetworkAdapterSettingsMapping(
        IEnumerable<NetworkAdapterSettings> networkAdapterSettingsCollection,
        Maybe<DnsServerSettings> maybeDnsServerSettings)
    {
        return networkAdapterSettingsCollection
            .Select(
                networkAdapterSettings =>
                {
                    VimApi.CustomizationIPSettings customizationIpSettings;
                    // Every addressing type other than Dynamic takes the static path, and that
                    // path reads the DNS settings through Value, so static adapters expect DNS
                    // server settings to be present.
                    if (networkAdapterSettings.AddressingType != NetworkAddressingType.Dynamic)
                    {
                        customizationIpSettings = CreateSettingsForAdapterWithStaticAddressing(
                            networkAdapterSettings.StaticIpAddressSettings,
                            maybeDnsServerSettings.Value);
                    }
                    else
                    {
                        customizationIpSettings = CreateSettingsForAdapterWithDynamicAddressing(maybeDnsServerSettings);
                    }

                    var customizationAdapterMapping = new VimApi.CustomizationAdapterMapping
                    {
                        adapter = customizationIpSettings,
                    };
                    return customizationAdapterMapping;
                })
            .ToArray();
    }

    private static VimApi
        .CustomizationIPSettings CreateSettingsForAdapterWithDynamicAddressing(
            Maybe<DnsServerSettings> maybeDnsServerSettings)
    {
        // Only the address source is set, so DHCP adapters carry no subnet mask or gateway.
        var networkAdapterSettings = new VimApi.CustomizationIPSettings
        {
            ip = new VimApi.CustomizationDhcpIpGenerator()
        };
        // The DNS server list is filled only when DNS settings exist; otherwise the adapter has no
        // DNS list of its own.
        maybeDnsServerSettings.Apply(
            dnsServerSettings =>
            {
                networkAdapterSettings.dnsServerList = dnsServerSettings.ExtractDnsServerSearchList().ToArray();
            });
        return networkAdapterSettings;
    }

    private static VimApi
        .CustomizationIPSettings CreateSettingsForAdapterWithStaticAddressing(
            StaticIpAddressSettings staticIpAddressingSettings,
            DnsServerSettings dnsSettings)
    {
        var networkAdapterSettings = new VimApi.CustomizationIPSettings();

        networkAdapterSettings.ip = new VimApi.CustomizationFixedIp
        {
            ipAddress = staticIpAddressingSettings.Address
        };
        networkAdapterSettings.subnetMask = staticIpAddressingSettings.Mask;
        // A single gateway is configured, wrapped in an array because the spec takes a list.
        networkAdapterSettings.gateway = new[]
        {
            staticIpAddressingSettings.Gateway
        };
        networkAdapterSettings.dnsServerList = dnsSettings.ExtractDnsServerSearchList().ToArray();
        return networkAdapterSettings;
    }

    public bool TreatErrorAsWarning => false;
}
