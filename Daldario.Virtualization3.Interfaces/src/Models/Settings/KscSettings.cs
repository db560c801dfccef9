/*
 * Ksc connection settings: a host address, plain and SSL ports as ServicePort values, and a
 * language string.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public class KscSettings
{
    public SecurityCenterHostAddress Address { get; set; }

    public ServicePort Port { get; set; }

    public ServicePort SslPort { get; set; }

    public string Language { get; set; }
}
