/*
 * Groups the projects that sit directly under one domain. The constructor takes the full project
 * list once and keeps the non-domain projects whose parent is this domain. It builds each of them
 * as an OpenStackProject, which in turn builds its own children from the same list, so the whole
 * tree exists when the constructor returns. The domain itself holds no connection, so Connect,
 * Disconnect and Dispose are empty.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.OpenStack.Extensions;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack
{
    /// <summary>
    /// A domain of the cloud; its managed hosts are the projects whose parent it is.
    /// </summary>
    public sealed class OpenStackDomain : HypervisorBase
    {
        private readonly DomainDetails _domain;
        private readonly OpenStackPlatformType _platformType;

        public OpenStackDomain(DomainDetails domain, IOpenstackClient openStackClient, IEnumerable<ProjectDetails> projects,
            ServiceAddress address, OpenStackPlatformType platformType, IOpenstackSettingsProvider settingsProvider,
            ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
        {
            _domain = domain;
            _platformType = platformType;
            var logger = parentComponentLogger.CreateChildLogger(typeof(OpenStackDomain), domain.Id);
            // Materialized once so every level of the tree filters the same array instead of
            // enumerating the caller's sequence again.
            var projectList = projects.ToArray();
            ManagedHosts = projectList
                .Where(x => !x.IsDomain && x.ParentId == domain.Id)
                .SelectNoThrow(x => new OpenStackProject(x, projectList, openStackClient, address, platformType, settingsProvider, this, sshClientFactory, logger),
                    (project, ex) => logger.Warn(ex, $"Failed to initialize project: '{project.Id}'"))
                .ToArray();
        }

        public override string Id => _domain.Id;

        public override string Name => _domain.Name;

        public override HypervisorType HypervisorType => _platformType.GetHypervisorType();

        public override IEnumerable<IVirtualInfrastructureEx> ManagedHosts { get; }

        public override bool IsConnected => true;

        public override void Connect()
        {
        }

        public override void Disconnect()
        {
        }

        public override void Dispose()
        {
        }
    }
}
