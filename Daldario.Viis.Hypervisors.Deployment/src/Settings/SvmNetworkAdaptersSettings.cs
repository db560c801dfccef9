using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Collections.ObjectModel;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// The network adapters the security virtual machine is to have; their presence asks for a reset
/// of its network.
/// </summary>
public class SvmNetworkAdaptersSettings : SimplexSettings
{
    public SvmNetworkAdaptersSettings(ReadOnlyCollection<INetworkAdapter> networkAdapters)
    {
        NetworkAdapters = networkAdapters;
    }

    public ReadOnlyCollection<INetworkAdapter> NetworkAdapters { get; }
}
