/*
 * Lists disk provisioning choices; Undefined makes the import step throw
 * ArgumentOutOfRangeException.
 */
namespace Daldario.Viis.Hypervisors.VmWare
{
	public enum DiskProvisioningPolicy
	{
		Undefined,
		Thick,
		Thin
	}
}
