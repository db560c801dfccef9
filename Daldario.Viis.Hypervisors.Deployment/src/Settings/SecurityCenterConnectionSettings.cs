/*
 * Holds the address and the two ports of the Security Center.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// The Security Center the security virtual machine's agent connects to.
/// </summary>
public class SecurityCenterConnectionSettings : SimplexSettings
{
    /// <summary>
    /// Private, so Create is the only way to build one.
    /// </summary>
    private SecurityCenterConnectionSettings(SecurityCenterHostAddress address, ServicePort port, ServicePort sslPort)
    {
        Address = address;
        Port = port;
        SslPort = sslPort;
    }

    /// <summary>
    /// Takes the plain port before the SSL port.
    /// </summary>
    public static SecurityCenterConnectionSettings Create(SecurityCenterHostAddress address, ServicePort port, ServicePort sslPort) =>
        new(address, port, sslPort);

    public SecurityCenterHostAddress Address { get; }

    public ServicePort Port { get; }

    /// <summary>
    /// SvmConfigurationSettings passes SslPort before Port to the nagent command, matching that
    /// command's parameter order.
    /// </summary>
    public ServicePort SslPort { get; }
}
