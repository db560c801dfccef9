/*
 * Holds the fixed lookup tables that translate between the string values in the web API's data
 * transfer objects and the enum values of the domain, hypervisor and OpenStack client models. Each
 * table is a static readonly field, built once by the class's static initialization from a
 * dictionary keyed by the wire text. The lookups themselves are done by OneToOneEnumMapper. Keys
 * are either literals, which pin an exact spelling such as "NO_ERROR" or "compute", or nameof
 * expressions, which take the text from the current member name. Several enums have more than one
 * table, so a caller must pick the table that matches the API version or field it is handling.
 */
using Common;
using Common.Attributes;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Model.Threat;
using OpenstackClient.Model;
using System.Collections.Generic;
using ProblemCode = Daldario.Virtualization.Models.ConnectionError;
using ServiceType = OpenstackClient.Model.ServiceType;

namespace Daldario.Viis.Infrastructures.WebApi.Converters
{
    /// <summary>
    /// The class has no methods; its whole content is the readonly fields below, each a separate
    /// table. Each dictionary is filled by a collection initializer, which calls Add. A duplicate
    /// key in any table therefore throws ArgumentException while the static fields are initialized.
    /// After that, the type fails with TypeInitializationException on every later access, not only
    /// for the table with the duplicate.
    /// </summary>
    [EnumStringDtoMapping]
    internal static class DtoMappings
    {
        #region V1
        /// <summary>
        /// V1 connection states. The texts are upper-case literals, for example "CONNECTED".
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization.Models.ConnectionStatus> DtoToConnectionStatusV1 =
            new OneToOneEnumMapper<Virtualization.Models.ConnectionStatus>(new Dictionary<string, Virtualization.Models.ConnectionStatus>
            {
                {"DISCONNECTED", Virtualization.Models.ConnectionStatus.Disconnected},
                {"CONNECTED", Virtualization.Models.ConnectionStatus.Connected},
                {"CONNECTING", Virtualization.Models.ConnectionStatus.Connecting},
            });

        /// <summary>
        /// V1 connection errors, using the ProblemCode alias from the using directives. The texts
        /// are upper-case literals, for example "NO_ERROR".
        /// </summary>
        internal static readonly OneToOneEnumMapper<ProblemCode> DtoToConnectionErrorV1 =
            new OneToOneEnumMapper<ProblemCode>(new Dictionary<string, ProblemCode>
            {
                {"NO_ERROR", ProblemCode.NoError},
                {"SERVER_ERROR", ProblemCode.ServerError},
                {"NETWORK_ERROR", ProblemCode.NetworkError},
                {"INVALID_CERTIFICATE", ProblemCode.InvalidCertificate},
                {"ACCESS_DENIED", ProblemCode.AccessDenied},
            });
        #endregion

        /// <summary>
        /// The success entry uses the literal "OK" because nameof(NsxTTestConnectionStatus.Ok)
        /// would give "Ok". The other seven entries take their text from the member name, so
        /// CertificateError pairs with the text "CertificateError". Renaming one of those members
        /// changes its wire text.
        /// </summary>
        internal static readonly OneToOneEnumMapper<NsxTTestConnectionStatus> DtoToNsxTTestConnectionStatusV1 =
            new OneToOneEnumMapper<NsxTTestConnectionStatus>(new Dictionary<string, NsxTTestConnectionStatus>
            {
                { "OK", NsxTTestConnectionStatus.Ok },
                { nameof(NsxTTestConnectionStatus.NetworkConnectionError), NsxTTestConnectionStatus.NetworkConnectionError },
                { nameof(NsxTTestConnectionStatus.CertificateError), NsxTTestConnectionStatus.CertificateError },
                { nameof(NsxTTestConnectionStatus.ProtocolError), NsxTTestConnectionStatus.ProtocolError },
                { nameof(NsxTTestConnectionStatus.ServiceNotFound), NsxTTestConnectionStatus.ServiceNotFound },
                { nameof(NsxTTestConnectionStatus.InvalidCredentials), NsxTTestConnectionStatus.InvalidCredentials },
                { nameof(NsxTTestConnectionStatus.ServiceInternalError), NsxTTestConnectionStatus.ServiceInternalError },
                { nameof(NsxTTestConnectionStatus.NotEnoughPrivileges), NsxTTestConnectionStatus.NotEnoughPrivileges },
            });

        /// <summary>
        /// Supported hypervisor platforms. The text is an upper-case literal. A platform
        /// missing here has no text in this table.
        /// </summary>
        internal static readonly OneToOneEnumMapper<InfrastructureType> DtoToInfrastructureType =
            new OneToOneEnumMapper<InfrastructureType>(new Dictionary<string, InfrastructureType>
            {
                {"XEN", InfrastructureType.Xen},
                {"LIBVIRT", InfrastructureType.Libvirt},
                {"PROXMOX", InfrastructureType.Proxmox},
                {"VMWARE", InfrastructureType.VmWare},
                {"ROSPLATFORMA", InfrastructureType.Rosplatforma},
                {"BASISVCONTROL", InfrastructureType.BasisVControl},
                {"FUSIONCOMPUTE", InfrastructureType.FusionCompute},
                {"NUTANIXPRISM", InfrastructureType.NutanixPrism},
                {"TIONIXOPENSTACK", InfrastructureType.TionixOpenStack},
                {"OPENSTACK", InfrastructureType.OpenStack},
                {"VKCLOUDOPENSTACK", InfrastructureType.VkCloudOpenStack},
                {"ALTVIRTUALIZATIONSERVER", InfrastructureType.ALTVirtualizationServer},
                {"ASTRALINUX", InfrastructureType.AstraLinux},
                {"NUMAVSERVER", InfrastructureType.NumaVServer},
            });

        /// <summary>
        /// This is the V3 counterpart of the V1 connection states. It has the same three upper-case
        /// texts, but maps them to the enum in the Virtualization3 model namespace, so the two
        /// tables are not interchangeable: each returns its own enum type.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus> DtoToConnectionStatusV3 =
            new OneToOneEnumMapper<Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus>(new()
            {
                    { "DISCONNECTED", Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus.Disconnected },
                    { "CONNECTING", Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus.Connecting },
                    { "CONNECTED", Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus.Connected }
            });

        /// <summary>
        /// This table shares five texts with the V1 error table, but four of them land on members
        /// with other names. "SERVER_ERROR" maps to RemoteServerError, "NETWORK_ERROR" to
        /// NetworkProblem, "INVALID_CERTIFICATE" to CertificateProblem, and "ACCESS_DENIED" to
        /// InsufficientPrivileges. "UNKNOWN_ERROR" and "UNAUTHORIZED" exist only here; the V1 table
        /// has neither text.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode> DtoToConnectionProblemCodeV3 =
            new OneToOneEnumMapper<Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode>(new()
            {
                    { "NO_ERROR", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.NoError },
                    { "UNKNOWN_ERROR", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.UnknownError },
                    { "SERVER_ERROR", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.RemoteServerError },
                    { "NETWORK_ERROR", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.NetworkProblem },
                    { "INVALID_CERTIFICATE", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.CertificateProblem },
                    { "ACCESS_DENIED", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.InsufficientPrivileges },
                    { "UNAUTHORIZED", Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode.InvalidCredentials}
            });

        /// <summary>
        /// Only two warning kinds have texts, both about the NSX connection. Any other
        /// InfrastructureWarningType value has no entry in this table.
        /// </summary>
        internal static readonly OneToOneEnumMapper<InfrastructureWarningType> DtoInfrastructureWarningTypeMapper =
            new OneToOneEnumMapper<InfrastructureWarningType>(new()
            {
                    { "NSX_CONNECTION_PROBLEM", InfrastructureWarningType.NsxConnectionProblem },
                    { "NSX_CERTIFICATE_PROBLEM", InfrastructureWarningType.NsxCertificateProblem }
            });

        /// <summary>
        /// The wire text is a lower-case literal, for example "compute".
        /// </summary>
        internal static readonly OneToOneEnumMapper<OpenstackClient.Model.ServiceType> DtoToOpenStackServiceTypeMapper = new(
            new Dictionary<string, OpenstackClient.Model.ServiceType>
            {
                { "compute", OpenstackClient.Model.ServiceType.Compute },
                { "neutron", OpenstackClient.Model.ServiceType.Neutron },
                { "cinder", OpenstackClient.Model.ServiceType.Cinder},
                { "glance", OpenstackClient.Model.ServiceType.Glance }
            }
        );

        /// <summary>
        /// This table maps the same four ServiceType values as DtoToOpenStackServiceTypeMapper, but
        /// from region error codes. Each code is NO_ plus the upper-case service name plus
        /// _SERVICE: for Cinder the service text is "cinder", while the region error text is
        /// "NO_CINDER_SERVICE". No key appears in both tables, so looking up a region error in the
        /// service table, or the reverse, finds no entry.
        /// </summary>
        internal static readonly OneToOneEnumMapper<OpenstackClient.Model.ServiceType> RegionErrorDtoToOpenStackServiceTypeMapper = new(
            new Dictionary<string, OpenstackClient.Model.ServiceType>
            {
                { "NO_COMPUTE_SERVICE", OpenstackClient.Model.ServiceType.Compute },
                { "NO_NEUTRON_SERVICE", OpenstackClient.Model.ServiceType.Neutron },
                { "NO_CINDER_SERVICE", OpenstackClient.Model.ServiceType.Cinder },
                { "NO_GLANCE_SERVICE", OpenstackClient.Model.ServiceType.Glance }
            }
        );

        #region V3
        /// <summary>
        /// Each of the eleven keys is exactly the member name, for example "NumberOfCores" for
        /// PropertyKey.NumberOfCores. The wire text therefore follows the enum: renaming a member
        /// changes the text this table holds. A member added to PropertyKey has no text until an
        /// entry is added here.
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
        /// Model-side inventory object types. Keys equal the member names through nameof, except the
        /// root, whose text is "VirtualInfrastructure".
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization.Models.Inventory.InventoryObjectType> DtoInventoryObjectTypeMapper =
            new OneToOneEnumMapper<Virtualization.Models.Inventory.InventoryObjectType>(new()
            {
                { "VirtualInfrastructure", Virtualization.Models.Inventory.InventoryObjectType.Root },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.Folder), Virtualization.Models.Inventory.InventoryObjectType.Folder },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.Datacenter), Virtualization.Models.Inventory.InventoryObjectType.Datacenter },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.Cluster), Virtualization.Models.Inventory.InventoryObjectType.Cluster },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.Host), Virtualization.Models.Inventory.InventoryObjectType.Host },
                { nameof(Virtualization.Models.Inventory.InventoryObjectType.VirtualMachine), Virtualization.Models.Inventory.InventoryObjectType.VirtualMachine },
            });

        /// <summary>
        /// This table maps to the DTO-side enum, not the model InventoryObjectType used by
        /// DtoInventoryObjectTypeMapper. The spellings differ between the two: this table holds
        /// "DataCenter" where the model table holds "Datacenter". It also has "SVM", "VM",
        /// "OpenstackProject" and "OpenstackDomain" but no root entry. The first value is written
        /// with the shorter Dto.Inventory path. The compiler resolves it through the enclosing
        /// namespace to the same enum as the other entries, since the dictionary accepts only that
        /// value type.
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
        /// There are two output levels, each keyed by its member name: "DetailedInfo" and
        /// "GeneralInfo".
        /// </summary>
        internal static readonly OneToOneEnumMapper<Viis.Infrastructures.Model.InventoryOutputType> DtoToInventoryOutputType =
            new OneToOneEnumMapper<Viis.Infrastructures.Model.InventoryOutputType>(new()
            {
                { nameof(Viis.Infrastructures.Model.InventoryOutputType.DetailedInfo), Viis.Infrastructures.Model.InventoryOutputType.DetailedInfo },
                { nameof(Viis.Infrastructures.Model.InventoryOutputType.GeneralInfo), Viis.Infrastructures.Model.InventoryOutputType.GeneralInfo },
            });

        /// <summary>
        /// Each of the eleven states listed, Unknown included, is keyed by its own member name, so
        /// "Snapshotting" pairs with VirtualMachineState.Snapshotting. No text here is upper-cased
        /// or lower-cased, unlike the literal tables above.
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
        /// The table's enum is HypervisorState. Its four texts equal the member names, for example
        /// "MaintenanceMode", so renaming a member changes the text.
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
        /// name. NsxT is the only entry, so no other NsxType value has a text in this table.
        /// </summary>
        internal static readonly OneToOneEnumMapper<NsxType> DtoToNsxType = new(new()
        {
            { "NSX-T", NsxType.NsxT },
        });

        /// <summary>
        /// This table has the same eight texts as DtoToNsxTTestConnectionStatusV1, with the same
        /// literal "OK" for Ok and nameof for the rest. Its values, however, are the V3 DTO enum.
        /// The two tables are separate dictionaries, so an entry added to one is not present in the
        /// other.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus> DtoToNsxTestConnectionStatusV3 =
            new(new()
            {
                { "OK", Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.Ok },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.NetworkConnectionError), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.NetworkConnectionError },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.CertificateError), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.CertificateError },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ProtocolError), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ProtocolError },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ServiceNotFound), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ServiceNotFound },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.InvalidCredentials), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.InvalidCredentials },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ServiceInternalError), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.ServiceInternalError },
                { nameof(Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.NotEnoughPrivileges), Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx.NsxTestConnectionStatus.NotEnoughPrivileges },
            });

        /// <summary>
        /// The texts are lower-case literals. nameof would give "Dynamic" and "Static", which are
        /// not keys in this table.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization3.Interfaces.Models.NetworkAddressingType> DtoToNetworkAddressingType =
            new(new()
            {
                { "dynamic", Virtualization3.Interfaces.Models.NetworkAddressingType.Dynamic },
                { "static", Virtualization3.Interfaces.Models.NetworkAddressingType.Static },
            });

        /// <summary>
        /// Where a security VM is placed: in an OpenStack project or on a host. The texts are lower
        /// camel case literals.
        /// </summary>
        internal static readonly OneToOneEnumMapper<Virtualization3.Interfaces.Models.Scenarios.SvmDeploymentLocationType> DtoToSvmDeploymentLocationType =
            new(new()
            {
                { "openstackProject", Virtualization3.Interfaces.Models.Scenarios.SvmDeploymentLocationType.OpenStackProject },
                { "host", Virtualization3.Interfaces.Models.Scenarios.SvmDeploymentLocationType.Host },
            });

        /// <summary>
        /// There are two threat kinds, with upper-case literal texts "FILE" and "NETWORK". The
        /// members are File and Network, so nameof would not produce these keys.
        /// </summary>
        internal static readonly OneToOneEnumMapper<ThreatType> DtoThreatTypeMapper =
            new OneToOneEnumMapper<ThreatType>(new()
            {
                    { "FILE", ThreatType.File },
                    { "NETWORK", ThreatType.Network },
            });
        #endregion
    }
}
