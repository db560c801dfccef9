using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the parameters of active connection with hypervisor.
/// </summary>
public class ConnectedHypervisorSettings : SimplexSettings
{
    /// <summary>
    /// The parameters of connection to hypervisor.
    /// </summary>
    /// <param name="address">
    /// The network address of hypervisor: host:port.
    /// </param>
    /// <param name="connectedHypervisor">
    /// The instance of established connection to hypervisor.
    /// </param>
    public ConnectedHypervisorSettings(ServiceAddress address, IHypervisor connectedHypervisor)
    {
        // Keeps a live hypervisor connection next to its address, so later steps can reuse it
        // without connecting again.
        Address = address;
        ConnectedHypervisor = connectedHypervisor;
    }

    /// <summary>
    /// Gets network address of hypervisor that are applied on deployment.
    /// </summary>
    /// <returns>
    /// Full network address of the 'hypervisor': {Ip, Port}.
    /// </returns>
    public ServiceAddress Address { get; }

    /// <summary>
    /// Gets network active connection with hypervisor that are applied on deployment.
    /// </summary>
    /// <returns>
    /// The established connection to the 'hypervisor'.
    /// </returns>
    public IHypervisor ConnectedHypervisor { get; }
}
