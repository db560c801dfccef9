using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the parameters needed for connection with hypervisor.
/// </summary>
public class ConnectionSettings : SimplexSettings
{
    /// <summary>
    /// The parameters of connection to hypervisor.
    /// </summary>
    /// <param name="address">
    /// The network address of hypervisor: host:port.
    /// </param>
    /// <param name="userName">
    /// The user name that are used during connection to hypervisor.
    /// </param>
    /// <param name="password">
    /// The password of the user that are used during connection to hypervisor.
    /// </param>
    public ConnectionSettings(string address, string userName, string password)
    {
        // The address is a raw host:port string and is not checked here.
        Address = address;
        UserName = userName;
        // The password is kept in memory but left out of JSON serialization by the JsonIgnore on
        // its property.
        Password = password;
    }

    /// <summary>
    /// Gets network address of hypervisor that are applied on deployment.
    /// </summary>
    /// <returns>
    /// Full network address of the 'hypervisor': {Ip, Port}.
    /// </returns>
    public string Address { get; }

    /// <summary>
    /// Gets 'user name' that are used during connection with hypervisor.
    /// </summary>
    /// <returns>
    /// The credentials: 'user name'.
    /// </returns>
    public string UserName { get; }

    /// <summary>
    /// Gets 'password' that are used during connection with hypervisor.
    /// </summary>
    /// <returns>
    /// The credentials: 'user password'.
    /// </returns>
    [JsonIgnore]
    public string Password { get; }
}
