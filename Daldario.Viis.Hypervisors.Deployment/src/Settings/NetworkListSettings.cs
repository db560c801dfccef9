using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Collections.ObjectModel;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the settings of network list.
/// </summary>
public class NetworkListSettings : SimplexSettings
{
    /// <summary>
    /// The settings of complex network: List[(Proxy or Management or Test), (Isolated or NAT or Bridged), Static IP address or not].
    /// </summary>
    /// <param name="networkSettingsCollection">
    /// A networks settings list information.
    /// </param>
    /// <param name="bindingInterfacesIsRequired">
    /// (Optional) Specify whether bindings of interfaces required or not. 
    /// </param>
    public NetworkListSettings(IEnumerable<NetworkAdapterSettings> networkSettingsCollection,
        bool bindingInterfacesIsRequired = false)
    {
        // The input is copied into a read-only collection, so later changes to the caller's
        // sequence do not show up here.
        NetworkSettingsCollection = networkSettingsCollection.ToReadOnlyCollection();
        BindingInterfacesIsRequired = bindingInterfacesIsRequired;
    }

    /// <summary>
    /// A networks settings list information.
    /// </summary>
    public ReadOnlyCollection<NetworkAdapterSettings> NetworkSettingsCollection { get; }

    /// <summary>
    /// Specifies whether bindings of interfaces required or not.
    /// </summary>
    public bool BindingInterfacesIsRequired { get; }
}
