/*
 * Empty abstract base that lets ConnectionInfo carry platform-specific details.
 * OpenStackConnectionDetails and XenConnectionDetails derive from it.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public abstract class ConnectionDetailsBase
{
}
