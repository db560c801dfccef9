/*
 * OpenStack connection details: the regions found on connect.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public class OpenStackConnectionDetails : ConnectionDetailsBase
{
    public OpenStackRegion[] Regions { get; set; }
}
