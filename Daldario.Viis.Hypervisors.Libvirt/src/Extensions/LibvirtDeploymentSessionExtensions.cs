/*
 * Libvirt deployment actions that each run one or two session scripts. DefineSvmDomain defines the
 * domain from the description file's path, then marks it autostart by name; the define must come
 * first, since autostart applies to an existing domain. GetKvmEmulatorPath returns the
 * capabilities script's output parsed as a UnixPath.
 */
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Libvirt.Deployment;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;

namespace Daldario.Viis.Hypervisors.Libvirt.Extensions
{
    public static class LibvirtDeploymentSessionExtensions
    {
        public static void DefineSvmDomain(
            this LibvirtDeploymentSession libvirtDeploymentSession, UnixPath svmDomainDescriptionFilePath, string svmDomainName)
        {
            libvirtDeploymentSession.RunScript<DefineSvmDomainScript>(svmDomainDescriptionFilePath.AsString);

            libvirtDeploymentSession.RunScript<MakeVmAutostartableScript>(svmDomainName);
        }

        public static UnixPath GetKvmEmulatorPath(
            this LibvirtDeploymentSession libvirtDeploymentSession)
        {
            return libvirtDeploymentSession.RunScript<GetCapabilitiesScript, UnixPath>();
        }
    }
}
