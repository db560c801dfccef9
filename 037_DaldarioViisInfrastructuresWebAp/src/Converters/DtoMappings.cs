using Common;
using Common.Attributes;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Model.Threat;
using OpenstackClient.Model;
using OpenstackClient.Model.Exception;
using System.Collections.Generic;
using ProblemCode = Daldario.Virtualization.Models.ConnectionError;
using ServiceType = OpenstackClient.Model.ServiceType;

namespace Daldario.Viis.Infrastructures.WebApi.Converters
{
    /// <summary>
    /// Marks this class as a holder of string-to-enum DTO tables. Each field below is one table,
    /// read in both directions, so every text and every value should appear at most once within a
    /// table.
    /// </summary>
    [EnumStringDtoMapping]
    internal static class DtoMappings
    {
        #region V1
        /// <summary>
        /// V1 connection states. Each text is the member name taken through nameof, for example
        /// "CONNECTED".
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization.Models.ConnectionStatus> DtoToConnectionStatusV1 =
            new OneToOneEnumMapper<Virtualization.Models.ConnectionStatus>(new Dictionary<string, Virtualization.Models.ConnectionStatus>
            {
                {nameof(Virtualization.Models.ConnectionStatus.DISCONNECTED), Virtualization.Models.ConnectionStatus.DISCONNECTED},
                {nameof(Virtualization.Models.ConnectionStatus.CONNECTED), Virtualization.Models.ConnectionStatus.CONNECTED},
                {nameof(Virtualization.Models.ConnectionStatus.CONNECTING), Virtualization.Models.ConnectionStatus.CONNECTING},
            });

        /// <summary>
        /// V1 connection errors, using the ProblemCode alias from the using directives. The texts
        /// are the member names of ConnectionError.
        /// </summary>
        internal static readonly OneToOneEnumMapper<ProblemCode> DtoToConnectionErrorV1 =
            new OneToOneEnumMapper<ProblemCode>(new Dictionary<string, ProblemCode>
            {
                {nameof(ProblemCode.NO_ERROR), ProblemCode.NO_ERROR},
                {nameof(ProblemCode.SERVER_ERROR), ProblemCode.SERVER_ERROR},
                {nameof(ProblemCode.NETWORK_ERROR), ProblemCode.NETWORK_ERROR},
                {nameof(ProblemCode.INVALID_CERTIFICATE), ProblemCode.INVALID_CERTIFICATE},
                {nameof(ProblemCode.ACCESS_DENIED), ProblemCode.ACCESS_DENIED},
            });
        #endregion

        /// <summary>
        /// Test-connection results for NSX-T in V1. This table keeps the same eight names as the V3
        /// table below but maps to a different enum type.
        /// </summary>
        internal static readonly OneToOneEnumMapper<NsxTTestConnectionStatus> DtoToNsxTTestConnectionStatusV1 =
            new OneToOneEnumMapper<NsxTTestConnectionStatus>(new Dictionary<string, NsxTTestConnectionStatus>
            {
                { nameof(NsxTTestConnectionStatus.OK), NsxTTestConnectionStatus.OK },
                { nameof(NsxTTestConnectionStatus.NetworkConnectionError), NsxTTestConnectionStatus.NetworkConnectionError },
                { nameof(NsxTTestConnectionStatus.CertificateError), NsxTTestConnectionStatus.CertificateError },
                { nameof(NsxTTestConnectionStatus.ProtocolError), NsxTTestConnectionStatus.ProtocolError },
                { nameof(NsxTTestConnectionStatus.ServiceNotFound), NsxTTestConnectionStatus.ServiceNotFound },
                { nameof(NsxTTestConnectionStatus.InvalidCredentials), NsxTTestConnectionStatus.InvalidCredentials },
                { nameof(NsxTTestConnectionStatus.ServiceInternalError), NsxTTestConnectionStatus.ServiceInternalError },
                { nameof(NsxTTestConnectionStatus.NotEnoughPrivileges), NsxTTestConnectionStatus.NotEnoughPrivileges },
            });

        /// <summary>
        /// Supported hypervisor platforms. The text is the upper-case member name. A platform
        /// missing here has no text in this table.
        /// </summary>
        internal static readonly OneToOneEnumMapper<InfrastructureType> DtoToInfrastructureType =
            new OneToOneEnumMapper<InfrastructureType>(new Dictionary<string, InfrastructureType>
            {
                {nameof(InfrastructureType.XEN), InfrastructureType.XEN},
                {nameof(InfrastructureType.LIBVIRT), InfrastructureType.LIBVIRT},
                {nameof(InfrastructureType.PROXMOX), InfrastructureType.PROXMOX},
                {nameof(InfrastructureType.VMWARE), InfrastructureType.VMWARE},
                {nameof(InfrastructureType.ROSPLATFORMA), InfrastructureType.ROSPLATFORMA},
                {nameof(InfrastructureType.BASISVCONTROL), InfrastructureType.BASISVCONTROL},
                {nameof(InfrastructureType.FUSIONCOMPUTE), InfrastructureType.FUSIONCOMPUTE},
                {nameof(InfrastructureType.NUTANIXPRISM), InfrastructureType.NUTANIXPRISM},
                {nameof(InfrastructureType.TIONIXOPENSTACK), InfrastructureType.TIONIXOPENSTACK},
                {nameof(InfrastructureType.OPENSTACK), InfrastructureType.OPENSTACK},
                {nameof(InfrastructureType.VKCLOUDOPENSTACK), InfrastructureType.VKCLOUDOPENSTACK},
                {nameof(InfrastructureType.ALTVIRTUALIZATIONSERVER), InfrastructureType.ALTVIRTUALIZATIONSERVER},
                {nameof(InfrastructureType.ASTRALINUX), InfrastructureType.ASTRALINUX},
                {nameof(InfrastructureType.NUMAVSERVER), InfrastructureType.NUMAVSERVER},
            });

        /// <summary>
        /// Keys here are string literals, not nameof, so renaming a member of this enum does not
        /// change the wire text. If a member is renamed, the literal must be kept or changed on
        /// purpose.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus> DtoToConnectionStatusV3 =
            new OneToOneEnumMapper<Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus>(new()
            {
                    { "DISCONNECTED", Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus.DISCONNECTED },
                    { "CONNECTING", Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus.CONNECTING },
                    { "CONNECTED", Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus.CONNECTED }
            });

        /// <summary>
        /// Literal keys, as in the V3 status table. Compared with the V1 error table, this one also
        /// carries UNKNOWN_ERROR and UNAUTHORIZED.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode> DtoToConnectionProblemCodeV3 =
            new OneToOneEnumMapper<Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode>(new()
            {
                    { "NO_ERROR", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.NO_ERROR },
                    { "UNKNOWN_ERROR", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.UNKNOWN_ERROR },
                    { "SERVER_ERROR", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.SERVER_ERROR },
                    { "NETWORK_ERROR", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.NETWORK_ERROR },
                    { "INVALID_CERTIFICATE", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.INVALID_CERTIFICATE },
                    { "ACCESS_DENIED", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.ACCESS_DENIED },
                    { "UNAUTHORIZED", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.UNAUTHORIZED}
            });

        /// <summary>
        /// Warning kinds that can be attached to an infrastructure. Only the two NSX problems have
        /// a text here.
        /// </summary>
        internal static readonly OneToOneEnumMapper<InfrastructureWarningType> DtoInfrastructureWarningTypeMapper =
            new OneToOneEnumMapper<InfrastructureWarningType>(new()
            {
                    { nameof(InfrastructureWarningType.NSX_CONNECTION_PROBLEM), InfrastructureWarningType.NSX_CONNECTION_PROBLEM },
                    { nameof(InfrastructureWarningType.NSX_CERTIFICATE_PROBLEM), InfrastructureWarningType.NSX_CERTIFICATE_PROBLEM }
            });

        /// <summary>
        /// Keys come from nameof, so the wire text is the lower-case member name, for example
        /// "compute". Renaming a ServiceType member changes what the API sends and accepts.
        /// </summary>
        internal static readonly OneToOneEnumMapper<OpenstackClient.Model.ServiceType> DtoToOpenStackServiceTypeMapper = new(
            new Dictionary<string, OpenstackClient.Model.ServiceType>
            {
                { nameof(OpenstackClient.Model.ServiceType.compute), OpenstackClient.Model.ServiceType.compute },
                { nameof(OpenstackClient.Model.ServiceType.neutron), OpenstackClient.Model.ServiceType.neutron },
                { nameof(OpenstackClient.Model.ServiceType.cinder), OpenstackClient.Model.ServiceType.cinder},
                { nameof(OpenstackClient.Model.ServiceType.glance), OpenstackClient.Model.ServiceType.glance }
            }
        );

        /// <summary>
        /// The same service values as the table above, keyed by region-error codes instead of
        /// service names. They are kept in a separate table so that each value has exactly one text
        /// per direction; merging the two would give compute, neutron, cinder and glance two
        /// strings each.
        /// </summary>
        internal static readonly OneToOneEnumMapper<OpenstackClient.Model.ServiceType> RegionErrorDtoToOpenStackServiceTypeMapper = new(
            new Dictionary<string, OpenstackClient.Model.ServiceType>
            {
                { "NO_COMPUTE_SERVICE", OpenstackClient.Model.ServiceType.compute },
                { "NO_NEUTRON_SERVICE", OpenstackClient.Model.ServiceType.neutron },
                { "NO_CINDER_SERVICE", OpenstackClient.Model.ServiceType.cinder },
                { "NO_GLANCE_SERVICE", OpenstackClient.Model.ServiceType.glance }
            }
        );

        #region V3
        /// <summary>
        /// Inventory property keys. The texts keep the member casing, for example "NumberOfCores".
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization.Models.Inventory.PropertyKey> DtoPropertyKeyMapper =
            new OneToOneEnumMapper<Virtualization.Models.Inventory.PropertyKey>(new()
            {
                { nameof(Virtualization.Models.Inventory.PropertyKey.Name), Virtualization.Models.Inventory.PropertyKey.Name },
                { nameof(Virtualization.Models.Inventory.PropertyKey.Uuid), Virtualization.Models.Inventory.PropertyKey.Uuid },
                { nameof(Virtualization.Models.Inventory.PropertyKey.Address), Virtualization.Models.Inventory.PropertyKey.Address },
                { nameof(Virtualization.Models.Inventory.PropertyKey.NumberOfCores), Virtualization.Models.Inventory.PropertyKey.NumberOfCores },
                { nameof(Virtualization.Models.Inventory.PropertyKey.NumberOfProcessors), Virtualization.Models.Inventory.PropertyKey.NumberOfProcessors },
                { nameof(Virtualization.Models.Inventory.PropertyKey.InfrastructureVersion), Virtualization.Models.Inventory.PropertyKey.InfrastructureVersion },
                { nameof(Virtualization.Models.Inventory.PropertyKey.OsVersion), Virtualization.Models.Inventory.PropertyKey.OsVersion },
                { nameof(Virtualization.Models.Inventory.PropertyKey.IpAddresses), Virtualization.Models.Inventory.PropertyKey.IpAddresses },
                { nameof(Virtualization.Models.Inventory.PropertyKey.ProjectId), Virtualization.Models.Inventory.PropertyKey.ProjectId },
                { nameof(Virtualization.Models.Inventory.PropertyKey.ServerGroupIds), Virtualization.Models.Inventory.PropertyKey.ServerGroupIds },
                { nameof(Virtualization.Models.Inventory.PropertyKey.AvailabilityZone), Virtualization.Models.Inventory.PropertyKey.AvailabilityZone }
            });

        /// <summary>
        /// Model-side inventory object types. Every key equals the member name through nameof, so
        /// these texts follow any rename of a member.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization.Models.Inventory.InventoryObjectType> DtoInventoryObjectTypeMapper =
            new OneToOneEnumMapper<Virtualization.Models.Inventory.InventoryObjectType>(new()
            {
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.VirtualInfrastructure), Virtualization.Models.Inventory.InventoryObjectType.VirtualInfrastructure },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.Folder), Virtualization.Models.Inventory.InventoryObjectType.Folder },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.Datacenter), Virtualization.Models.Inventory.InventoryObjectType.Datacenter },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.Cluster), Virtualization.Models.Inventory.InventoryObjectType.Cluster },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.Host), Virtualization.Models.Inventory.InventoryObjectType.Host },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.VirtualMachine), Virtualization.Models.Inventory.InventoryObjectType.VirtualMachine },
            });

        /// <summary>
        /// Maps to the DTO enum, not to the model enum in the table above. The two tables use
        /// different member sets and spellings, for example DataCenter here and Datacenter there,
        /// so texts from one cannot be used with the other.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Viis.Infrastructures.Dto.Inventory.InventoryObjectType> DtoToInventoryObjectType = new(
            new()
            {
                    { nameof(Viis.Infrastructures.Dto.Inventory.InventoryObjectType.DataCenter),  Dto.Inventory.InventoryObjectType.DataCenter},
                    { nameof(Viis.Infrastructures.Dto.Inventory.InventoryObjectType.Folder), Viis.Infrastructures.Dto.Inventory.InventoryObjectType.Folder},
                    { nameof(Viis.Infrastructures.Dto.Inventory.InventoryObjectType.Cluster), Viis.Infrastructures.Dto.Inventory.InventoryObjectType.Cluster},
                    { nameof(Viis.Infrastructures.Dto.Inventory.InventoryObjectType.Host), Viis.Infrastructures.Dto.Inventory.InventoryObjectType.Host},
                    { nameof(Viis.Infrastructures.Dto.Inventory.InventoryObjectType.OpenstackProject), Viis.Infrastructures.Dto.Inventory.InventoryObjectType.OpenstackProject},
                    { nameof(Viis.Infrastructures.Dto.Inventory.InventoryObjectType.OpenstackDomain), Viis.Infrastructures.Dto.Inventory.InventoryObjectType.OpenstackDomain},
                    { nameof(Viis.Infrastructures.Dto.Inventory.InventoryObjectType.SVM), Viis.Infrastructures.Dto.Inventory.InventoryObjectType.SVM},
                    { nameof(Viis.Infrastructures.Dto.Inventory.InventoryObjectType.VM), Viis.Infrastructures.Dto.Inventory.InventoryObjectType.VM},
            }
        );

        /// <summary>
        /// Chooses between detailed and general inventory output.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Viis.Infrastructures.Model.InventoryOutputType> DtoToInventoryOutputType =
            new OneToOneEnumMapper<Viis.Infrastructures.Model.InventoryOutputType>(new()
            {
                { nameof(Viis.Infrastructures.Model.InventoryOutputType.DetailedInfo), Viis.Infrastructures.Model.InventoryOutputType.DetailedInfo },
                { nameof(Viis.Infrastructures.Model.InventoryOutputType.GeneralInfo), Viis.Infrastructures.Model.InventoryOutputType.GeneralInfo },
            });

        /// <summary>
        /// Virtual machine power and transition states. Unknown has its own text, so it maps like
        /// any other state rather than standing in for an unmatched string.
        /// </summary>
        internal static readonly OneToOneEnumMapper<VirtualMachineState> DtoToVirtualMachineState = new(new()
        {
            { nameof(VirtualMachineState.Stopped), VirtualMachineState.Stopped },
            { nameof(VirtualMachineState.Enabled), VirtualMachineState.Enabled },
            { nameof(VirtualMachineState.Paused), VirtualMachineState.Paused },
            { nameof(VirtualMachineState.Pausing), VirtualMachineState.Pausing },
            { nameof(VirtualMachineState.Resuming), VirtualMachineState.Resuming },
            { nameof(VirtualMachineState.Saving), VirtualMachineState.Saving },
            { nameof(VirtualMachineState.Snapshotting), VirtualMachineState.Snapshotting },
            { nameof(VirtualMachineState.Starting), VirtualMachineState.Starting },
            { nameof(VirtualMachineState.Stopping), VirtualMachineState.Stopping },
            { nameof(VirtualMachineState.Suspended), VirtualMachineState.Suspended },
            { nameof(VirtualMachineState.Unknown), VirtualMachineState.Unknown },
        });

        /// <summary>
        /// The enum is HypervisorState, but the field name refers to the state of a VM location.
        /// Its texts are Stopped, Started, MaintenanceMode and Unknown.
        /// </summary>
        internal static readonly OneToOneEnumMapper<HypervisorState> DtoToVmLocationState = new(new()
        {
            { nameof(HypervisorState.Stopped), HypervisorState.Stopped },
            { nameof(HypervisorState.Started), HypervisorState.Started },
            { nameof(HypervisorState.MaintenanceMode), HypervisorState.MaintenanceMode },
            { nameof(HypervisorState.Unknown), HypervisorState.Unknown },
        });

        /// <summary>
        /// A literal is used because the wire text "NSX-T" contains a hyphen and cannot be a member
        /// name. NSX_T is the only entry, so no other NsxType value has a text in this table.
        /// </summary>
        internal static readonly OneToOneEnumMapper<NsxType> DtoToNsxType = new(new()
        {
            { "NSX-T", NsxType.NSX_T },
        });

        /// <summary>
        /// V3 counterpart of the V1 NSX-T test-connection table. It has the same eight texts but
        /// maps to the V3 DTO enum, so a name added to one table is not known to the other.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus> DtoToNsxTestConnectionStatusV3 =
            new(new()
            {
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.OK), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.OK },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.NetworkConnectionError), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.NetworkConnectionError },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.CertificateError), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.CertificateError },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ProtocolError), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ProtocolError },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ServiceNotFound), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ServiceNotFound },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.InvalidCredentials), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.InvalidCredentials },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ServiceInternalError), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ServiceInternalError },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.NotEnoughPrivileges), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.NotEnoughPrivileges },
            });

        internal static readonly OneToOneEnumMapper<Virtualization3.Interfaces.Models.NetworkAddressingType> DtoToNetworkAddressingType =
            new(new()
            {
                { nameof(Virtualization3.Interfaces.Models.NetworkAddressingType.dynamic), Virtualization3.Interfaces.Models.NetworkAddressingType.dynamic },
                { nameof(Virtualization3.Interfaces.Models.NetworkAddressingType.@static), Virtualization3.Interfaces.Models.NetworkAddressingType.@static },
            });

        /// <summary>
        /// Where a security VM is placed: in an OpenStack project or on a host. The texts are lower
        /// camel case, matching the member names.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization3.Interfaces.Models.Scenarios.SvmDeploymentLocationType> DtoToSvmDeploymentLocationType =
            new(new()
            {
                { nameof(Virtualization3.Interfaces.Models.Scenarios.SvmDeploymentLocationType.openstackProject), Virtualization3.Interfaces.Models.Scenarios.SvmDeploymentLocationType.openstackProject },
                { nameof(Virtualization3.Interfaces.Models.Scenarios.SvmDeploymentLocationType.host), Virtualization3.Interfaces.Models.Scenarios.SvmDeploymentLocationType.host },
            });

        /// <summary>
        /// Threat kinds. Only FILE and NETWORK have a text.
        /// </summary>
        internal static readonly OneToOneEnumMapper<ThreatType> DtoThreatTypeMapper =
            new OneToOneEnumMapper<ThreatType>(new()
            {
                    { nameof(ThreatType.FILE), ThreatType.FILE },
                    { nameof(ThreatType.NETWORK), ThreatType.NETWORK },
            });
        #endregion
    }
}
