/*
 * Xen connection details holding the primary server address.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public class XenConnectionDetails : ConnectionDetailsBase
{
    public string PrimaryServerAddress { get; set; }
}
