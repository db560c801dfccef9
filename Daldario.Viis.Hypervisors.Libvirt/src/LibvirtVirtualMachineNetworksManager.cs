/*
 * Changes a libvirt virtual machine's network interfaces through its declaration configurer, each
 * change running as a job. Each job opens one configuration session, applies its edits and
 * disposes the session when the job body ends.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public class LibvirtVirtualMachineNetworksManager : INetworkAdaptersManager
    {
        private readonly SvmDeclarationConfigurer _svmDeclarationConfigurer;

        public LibvirtVirtualMachineNetworksManager(SvmDeclarationConfigurer svmDeclarationConfigurer)
        {
            _svmDeclarationConfigurer = svmDeclarationConfigurer;
        }

        public IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters)
        {
            return TaskJob.StartNew("Add networks to Libvirt virtual machine", (_, __) =>
            {
                using var configurationSession = _svmDeclarationConfigurer.StartConfiguration();

                // Adapters are enumerated inside the job, in the caller's order; this path calls
                // only AddNetworkAdapter, never ClearNetworkInterfaces.
                networkAdapters.ForEach(networkAdapter =>
                {
                    configurationSession.AddNetworkAdapter(networkAdapter);
                });
            });
        }

        public IJob ClearAdapters()
        {
            return TaskJob.StartNew("Remove networks of Libvirt virtual machine", (_, __) =>
            {
                using var configurationSession = _svmDeclarationConfigurer.StartConfiguration();

                configurationSession.ClearNetworkInterfaces();
            });
        }
    }
}
