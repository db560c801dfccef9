/*
 * Represents one project both as a deployment target and as a node of the project tree. The
 * constructor gets a project-scoped client from the shared OpenStack client and recursively builds
 * its child projects from the full project list, passing itself as their parent. Every list
 * property calls the API again through that project client on each read, and the list setters
 * reject assignment. Deployment tokens bundle this project, its client, an image upload manager
 * and the SSH client factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.OpenStack.Deployment;
using Daldario.Viis.Hypervisors.OpenStack.Extensions;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack
{
    /// <summary>
    /// A project of the cloud, the place SVMs are deployed to. Its lists are read live through the
    /// project's client; its managed hosts are its child projects.
    /// </summary>
    public sealed class OpenStackProject : HypervisorBase, IOpenStackProject
    {
        private readonly ProjectDetails _project;
        private readonly OpenStackPlatformType _platformType;
        private readonly IOpenstackSettingsProvider _settingsProvider;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Scoped to this project's Id; all reads and deployments of the project go through it.
        /// </summary>
        private readonly IProjectClient _projectClient;

        public OpenStackProject(ProjectDetails project, IEnumerable<ProjectDetails> projects, IOpenstackClient openStackClient,
            ServiceAddress address, OpenStackPlatformType platformType, IOpenstackSettingsProvider settingsProvider,
            IVirtualInfrastructureEx? parent, ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
        {
            _project = project;
            _platformType = platformType;
            _settingsProvider = settingsProvider;
            _sshClientFactory = sshClientFactory;
            _logger = parentComponentLogger.CreateChildLogger(typeof(OpenStackProject), project.Id);
            _projectClient = openStackClient.GetProjectClient(project.Id);
            Parent = parent;
            var projectList = projects.ToArray();
            // Children receive this instance as their parent while it is still being constructed.
            // They also get this project's logger as their parent logger, so log scopes nest along
            // the tree.
            ManagedHosts = projectList
                .Where(x => !x.IsDomain && x.ParentId == project.Id)
                .SelectNoThrow(x => new OpenStackProject(x, projectList, openStackClient, address, platformType, settingsProvider, this, sshClientFactory, _logger),
                    (child, ex) => _logger.Warn(ex, $"Failed to initialize project: '{child.Id}'"))
                .ToArray();
        }

        public override string Id => _project.Id;

        public override string Name => _project.Name;

        public string DisplayName => _project.Name;

        /// <summary>
        /// The domain or project this project sits under; null for a parentless project.
        /// </summary>
        public IVirtualInfrastructureEx? Parent { get; }

        public override HypervisorType HypervisorType => _platformType.GetHypervisorType();

        public override IEnumerable<IVirtualInfrastructureEx> ManagedHosts { get; }

        public override bool IsConnected => true;

        public HypervisorState HypervisorState => HypervisorState.Running;

        /// <summary>
        /// Volumes are made per SVM from a volume type, so a project offers no disks.
        /// </summary>
        public IList<IVirtualDisk> Disks => new List<IVirtualDisk>();

        /// <summary>
        /// Each read fetches the project's networks again and wraps each one as an
        /// OpenStackVirtualNetwork.
        /// </summary>
        public IList<IVirtualNetwork> Networks => _projectClient.GetNetworksAsync().GetResult()
            .Select(x => (IVirtualNetwork)new OpenStackVirtualNetwork(x))
            .ToList();

        /// <summary>
        /// Each read wraps every VM the project client returns; no host filter applies.
        /// </summary>
        public IList<IVirtualMachine> Machines => _projectClient.GetVmsAsync().GetResult()
            .Select(x => (IVirtualMachine)new OpenStackVirtualMachine(x, _projectClient, _logger))
            .ToList();

        /// <summary>
        /// Memory quota of the project less the memory in use, in bytes.
        /// </summary>
        public long AvailablePhysicalMemory
        {
            get
            {
                var absolute = _projectClient.GetLimitsAsync().GetResult()?.Absolute;
                // Example: 51,200 MB total and 20,480 MB used give 30,720 × 1,048,576 =
                // 32,212,254,720 bytes. The 1024L makes the product a long before it can exceed
                // the int range. A null limits response or a missing figure counts as 0.
                return ((absolute?.TotalMemoryMb ?? 0) - (absolute?.UsedMemoryMb ?? 0)) * 1024L * 1024;
            }
        }

        public IList<VolumeTypeDetails> VolumeTypes => _projectClient.GetVolumeTypesAsync().GetResult().ToList();

        public IList<SecurityGroupDetails> SecurityGroups
        {
            get => _projectClient.GetSecurityGroupsAsync().GetResult().ToList();
            // These lists can only be read from the cloud; assigning any of them throws
            // NotSupportedException.
            set => throw new NotSupportedException();
        }

        public IList<FlavorDetails> Flavors
        {
            get => _projectClient.GetFlavorsAsync().GetResult().ToList();
            set => throw new NotSupportedException();
        }

        public IList<ServerGroupDetails> ServerGroups
        {
            get => _projectClient.GetServerGroupsAsync().GetResult().ToList();
            set => throw new NotSupportedException();
        }

        public IList<AvailabilityZoneDetails> AvailabilityZones
        {
            get => _projectClient.GetAvailabilityZonesAsync().GetResult().ToList();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// The cast throws InvalidCastException for a machine not created by this provider; the
        /// returned job is the machine's own delete.
        /// </summary>
        public IJob DeleteVirtualMachine(IVirtualMachine virtualMachine) => ((OpenStackVirtualMachine)virtualMachine).Delete();

        /// <summary>
        /// A single deployment uploads its own image.
        /// </summary>
        public IDeploymentToken CreateDeploymentToken() =>
            CreateDeploymentToken(new OpenStackImageUploadManager(new Dictionary<string, int> { [Id] = 1 }, _logger));

        /// <summary>
        /// Takes the upload manager from the caller, so one shared manager can be given to several
        /// tokens.
        /// </summary>
        public IDeploymentToken CreateDeploymentToken(OpenStackImageUploadManager openStackImageUploadManager) =>
            new OpenStackDeploymentToken(this, _projectClient, openStackImageUploadManager, _settingsProvider, _sshClientFactory, _logger);

        /// <summary>
        /// The project holds no connection of its own, so these lifecycle methods are empty.
        /// </summary>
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
