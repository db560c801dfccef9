/*
 * Finds the host path of an LVM device by running a lookup script through a Proxmox deployment
 * session. It polls up to five times, one second apart, and throws CannotFindLvmDiskException when
 * every attempt comes back empty.
 */
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Proxmox.Deployment.Exceptions;
using Daldario.Viis.Hypervisors.Proxmox.Scripts;
using System;
using System.Threading;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment.Extensions
{
    public static class ProxmoxDeploymentSessionExtensions
    {
        private const int AttemptsCount = 5;
        private static readonly TimeSpan OneSecond = TimeSpan.FromSeconds(1);

        public static UnixPath GetLvmDiskPath(this ProxmoxDeploymentSession deploymentSession, string deviceName)
        {
            for (var attempts = 1; attempts <= AttemptsCount; attempts++)
            {
                var devicePath = deploymentSession.RunScript<GetLvmDevicePathScript, string>(new[] { deviceName });
                if (!string.IsNullOrEmpty(devicePath))
                {
                    // Script output may end with a newline or spaces, so output made only of
                    // whitespace counts as not found and is retried.
                    devicePath = devicePath.Trim('\n', ' ');
                    if (!string.IsNullOrEmpty(devicePath))
                    {
                        return new UnixPath(devicePath);
                    }
                }

                Thread.Sleep(OneSecond);
            }

            throw new CannotFindLvmDiskException($"Cannot find LVM disk '{deviceName}'");
        }
    }
}
