/*
 * Converts between OpenStack API DTOs and the client's model types, in both directions. Each
 * ToModel extension copies fields from a DTO into a new model object and converts nested DTOs
 * through further ToModel calls. ToDto and ToDetailsDto build request DTOs from models, often
 * wrapping the details in an outer container DTO. String codes for image visibility, block device
 * source and destination, VM status, endpoint interface, link relation and version status go
 * through the static mapper tables at the top. Service types use prefix matching, and VM actions
 * and service descriptions use switches that throw on values they do not handle.
 */
using Daldario.VIIS.Serialization;
using OpenstackClient.Dto;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace OpenstackClient.Extensions
{
    public static class KeystoneDtoExtension
    {
        /// <summary>
        /// Each table pairs API strings, spelled exactly as written here, with enum members and
        /// passes a fallback member as unknown. FromOrDefault is called to read API strings and To
        /// to write them. Case differs between tables: lower case here, upper case for VM status,
        /// capitalised for endpoint interfaces.
        /// </summary>
        private static readonly ApiEnumMapper<ImageVisibilityType> ImageVisibilityTypeMapper =
            new ApiEnumMapper<ImageVisibilityType>(new[] {
                ("public", ImageVisibilityType.Public),
                ("private", ImageVisibilityType.Private),
                ("shared", ImageVisibilityType.Shared),
                ("community", ImageVisibilityType.Community),
                }, unknown: ImageVisibilityType.Undefined);

        /// <summary>
        /// Used in both directions. ToModel reads SourceType with FromOrDefault and ToDto writes it
        /// back with To, so a change here alters request bodies as well as parsed responses.
        /// </summary>
        private static readonly ApiEnumMapper<BlockDeviceSourceType> BlockDeviceSourceTypeMapper =
            new ApiEnumMapper<BlockDeviceSourceType>(new[] {
                ("blank", BlockDeviceSourceType.Blank),
                ("image", BlockDeviceSourceType.Image),
                ("snapshot", BlockDeviceSourceType.Snapshot),
                ("volume", BlockDeviceSourceType.Volume),
                }, unknown: BlockDeviceSourceType.Unknown);

        /// <summary>
        /// Shared by BlockDeviceMapping ToModel and ToDto in the same way as the source-type table,
        /// with two listed destinations.
        /// </summary>
        private static readonly ApiEnumMapper<BlockDeviceDestinationType> BlockDeviceDestinationTypeMapper =
            new ApiEnumMapper<BlockDeviceDestinationType>(new[] {
                ("local", BlockDeviceDestinationType.Local),
                ("volume", BlockDeviceDestinationType.Volume),
                }, unknown: BlockDeviceDestinationType.Unknown);

        /// <summary>
        /// Only read through ToVmStatus. The listed "UNKNOWN" string and the unknown fallback both
        /// give VmStatus.Unknown, so a parsed Unknown does not show whether that exact string was
        /// received.
        /// </summary>
        private static readonly ApiEnumMapper<VmStatus> VmStatusMapper =
            new ApiEnumMapper<VmStatus>(new[] {
                ("ACTIVE", VmStatus.Active),
                ("BUILD", VmStatus.Build),
                ("DELETED", VmStatus.Deleted),
                ("ERROR", VmStatus.Error),
                ("HARD_REBOOT", VmStatus.HandReboot),
                ("MIGRATING", VmStatus.Migrating),
                ("PASSWORD", VmStatus.Password),
                ("PAUSED", VmStatus.Paused),
                ("REBOOT", VmStatus.Reboot),
                ("REBUILD", VmStatus.Rebuild),
                ("RESCUE", VmStatus.Rescue),
                ("RESIZE", VmStatus.Resize),
                ("REVERT_RESIZE", VmStatus.RevertResize),
                ("SHELVED", VmStatus.Shelved),
                ("SHELVED_OFFLOADED", VmStatus.ShelvedOffloaded),
                ("SHUTOFF", VmStatus.Shutoff),
                ("SOFT_DELETED", VmStatus.SoftDeleted),
                ("SUSPENDED", VmStatus.Suspended),
                ("UNKNOWN", VmStatus.Unknown),
                ("VERIFY_RESIZE", VmStatus.VerifyResize),
                }, unknown: VmStatus.Unknown);

        /// <summary>
        /// Unlike the other tables, these strings are capitalised.
        /// </summary>
        private static readonly ApiEnumMapper<EndpointInterfaceType> EndpointInterfaceTypeMapper =
            new ApiEnumMapper<EndpointInterfaceType>(new[] {
                ("Admin", EndpointInterfaceType.Admin),
                ("Internal", EndpointInterfaceType.Internal),
                ("Public", EndpointInterfaceType.Public),
                }, unknown: EndpointInterfaceType.Unknown);

        private static readonly ApiEnumMapper<ServiceRelationType> ServiceRelationTypeMapper =
            new ApiEnumMapper<ServiceRelationType>(new[] {
                ("describedby", ServiceRelationType.Describedby),
                ("alternative", ServiceRelationType.Alternative),
                ("bookmark", ServiceRelationType.Bookmark),
                ("self", ServiceRelationType.Self),
                ("next", ServiceRelationType.Next),
                ("previous", ServiceRelationType.Previous),
                }, unknown: ServiceRelationType.Unknown);

        /// <summary>
        /// Mixes three upper-case codes with the lower-case "stable", each mapped to its own
        /// member.
        /// </summary>
        private static readonly ApiEnumMapper<VersionStatusType> VersionStatusTypeMapper =
            new ApiEnumMapper<VersionStatusType>(new[] {
                ("CURRENT", VersionStatusType.Current),
                ("SUPPORTED", VersionStatusType.Supported),
                ("DEPRECATED", VersionStatusType.Deprecated),
                ("stable", VersionStatusType.Stable),
                }, unknown: VersionStatusType.Unknown);

        /// <summary>
        /// AuthToken comes from the outer DTO, while the times and catalogs come from the nested
        /// Token. A missing Token leaves IssuedAt, ExpiredAt and ServiceCatalogs null instead of
        /// throwing. Times that fail to parse also become null, through ToNullableDateTime.
        /// </summary>
        internal static SessionToken ToModel(this TokenDto value)
        {
            return new SessionToken
            {
                AuthToken = value.AuthToken,
                IssuedAt = ToNullableDateTime(value.Token?.IssuedAt),
                ExpiredAt = ToNullableDateTime(value.Token?.ExpiredAt),
                ServiceCatalogs = value.Token?.Catalogs?.Select(data => data.ToModel()).ToArray()
            };
        }

        /// <summary>
        /// ServiceType is found by prefix matching in ToServiceType rather than by a mapper table.
        /// A catalog with no endpoint list gives null Endpoints, not an empty array.
        /// </summary>
        internal static ServiceCatalog ToModel(this CatalogDto value)
        {
            return new ServiceCatalog
            {
                ServiceType = value.Type.ToServiceType(),
                Endpoints = value.Endpoints?.Select(e => e.ToModel()).ToArray()
            };
        }

        /// <summary>
        /// InterfaceType goes through the capitalised endpoint interface table. Url is passed
        /// straight to the EndpointAddress constructor.
        /// </summary>
        internal static Endpoint ToModel(this EndpointDto value)
        {
            return new Endpoint
            {
                Id = value.Id,
                Address = new EndpointAddress(value.Url),
                Region = value.Region,
                RegionId = value.RegionId,
                InterfaceType = value.InterfaceType.ToInterfaceType()
            };
        }

        /// <include file='../Doc/KeystoneClient.xml' path='members/member[@name="ToModelDomains"]/*' />
        public static DomainDetails[]? ToModel(this DomainDetailsListDto value)
        {
            // A null Domains list gives a null result. Otherwise an array is built at once, with
            // one DomainDetails per entry in source order.
            return value.Domains?.Select(data => data.ToModel()).ToArray();
        }

        internal static DomainDetails ToModel(this DomainDetailsDto value)
        {
            return new DomainDetails
            {
                Id = value.Id,
                Name = value.Name,
                Enabled = value.Enabled
            };
        }

        internal static ProjectDetails[]? ToModel(this ProjectDetailsListDto value)
        {
            // Built eagerly like the domain list. A null Projects list gives null.
            return value.Projects?.Select(e => e.ToModel()).ToArray();
        }

        internal static ProjectDetails ToModel(this ProjectDetailsDto value)
        {
            return new ProjectDetails
            {
                Id = value.Id,
                Name = value.Name,
                IsDomain = value.IsDomain,
                DomainId = value.DomainId,
                Enabled = value.Enabled,
                ParentId = value.ParentId
            };
        }

        /// <summary>
        /// Status uses the version status table. A missing link list leaves ServiceLinks null.
        /// </summary>
        internal static ServiceVersion ToModel(this ServiceVersionDto value)
        {
            return new ServiceVersion
            {
                Id = value.Id,
                Status = value.Status.ToVersionStatusType(),
                ServiceLinks = value.ServiceLinks?.Select(e => e.ToModel()).ToArray()
            };
        }

        internal static ServiceLink ToModel(this ServiceLinkDto value)
        {
            return new ServiceLink
            {
                Address = value.Address,
                RelationType = value.RelationType.ToServiceRelationType()
            };
        }

        internal static IEnumerable<AvailabilityZoneDetails>? ToModel(this AvailabilityZoneDetailsListDto value)
        {
            // Returns a deferred Select, unlike the domain and project lists. Each enumeration
            // runs ToModel again and yields new AvailabilityZoneDetails objects, so enumerating
            // twice gives distinct instances.
            return value.AvailabilityZones?.Select(e => e.ToModel());
        }

        internal static AvailabilityZoneDetails ToModel(this AvailabilityZoneDetailsDto value)
        {
            // AvailabilityZoneState takes only the nested Available value and is null when the
            // state object is absent.
            return new AvailabilityZoneDetails
            {
                AvailabilityZoneState = value.AvailabilityZoneState?.Available,
                ZoneName = value.ZoneName
            };
        }

        internal static IEnumerable<FlavorDetails>? ToModel(this FlavorsListDto value,
            IOpenstackSettingsProvider openstackSettingsProvider)
        {
            // Deferred: the settings provider is read when the result is enumerated, not when this
            // method is called. A settings change between those two moments shows up in the
            // flavors.
            return value.Flavors?.Select(e => e.ToModel(openstackSettingsProvider));
        }

        internal static FlavorDetails ToModel(this FlavorDetailsDto value,
            IOpenstackSettingsProvider openstackSettingsProvider)
        {
            // The basic fields are copied first, because FlavorIsSuitableForDeploy reads them from
            // the model object, not from the DTO.
            var flavor = new FlavorDetails
            {
                Id = value.Id,
                Name = value.Name,
                VCpus = value.VCpus,
                RamInMegabytes = value.RamInMegabytes,
                DiskInGigabytes = value.DiskInGigabytes
            };

            // Only flavors that pass the minimum checks get SuitableForSvmVersions. For any other
            // flavor this method leaves that property untouched.
            if (FlavorIsSuitableForDeploy(flavor, openstackSettingsProvider))
            {
                flavor.SuitableForSvmVersions = openstackSettingsProvider.SupportedSvmVersions;
            }

            return flavor;
        }

        internal static IEnumerable<HypervisorDetails>? ToModel(this HypervisorsDetailsListDto value)
        {
            return value.Hypervisors?.Select(e => e.ToModel());
        }

        internal static HypervisorDetails ToModel(this HypervisorDetailsDto value)
        {
            // The raw CpuInfo payload is deserialized into CpuInfoDto. A null result or a missing
            // topology makes the socket and core counts null.
            var cpuInfo = value.CpuInfo.Deserialize<CpuInfoDto>();

            return new HypervisorDetails
            {
                Id = value.Id,
                Name = value.Name,
                NumberOfSockets = cpuInfo?.Topology?.Sockets,
                NumberOfCoresPerSocket = cpuInfo?.Topology?.CoresPerSocket
            };
        }

        internal static IEnumerable<Image>? ToModel(this ImageListDto value)
        {
            return value.Images?.Select(e => e.ToModel());
        }

        internal static Image ToModel(this ImageDto value)
        {
            return new Image
            {
                Id = value.Id,
                Name = value.Name,
                Status = value.Status,
                DiskFormat = value.DiskFormat,
                ContainerFormat = value.ContainerFormat,
                Visibility = value.Visibility.ToImageVisibilityType()
            };
        }

        internal static LimitsDetails? ToModel(this LimitsDto value)
        {
            // A null Limits gives null. Otherwise the nested details are converted.
            return value.Limits?.ToModel();
        }

        internal static LimitsDetails ToModel(this LimitsDetailsDto value)
        {
            // Absolute is converted without a null check, so the DTO must carry an Absolute object
            // for this call to succeed.
            return new LimitsDetails
            {
                Absolute = value.Absolute.ToModel()
            };
        }

        internal static Absolute ToModel(this AbsoluteDto value)
        {
            return new Absolute
            {
                TotalMemoryMb = value.TotalMemoryMb,
                UsedMemoryMb = value.UsedMemoryMb
            };
        }

        internal static IEnumerable<Network>? ToModel(this NetworkListDto value)
        {
            return value.Networks?.Select(e => e.ToModel());
        }

        internal static Network ToModel(this NetworkDto value)
        {
            return new Network
            {
                Id = value.Id,
                Name = value.Name,
                PortSecurityEnabled = value.PortSecurityEnabled
            };
        }

        internal static Port? ToModel(this PortDto? value)
        {
            // Accepts a null DTO: a null PortDto or a null PortDetails gives null.
            return value?.PortDetails?.ToModel();
        }

        internal static Port ToModel(this PortDetailsDto value)
        {
            // FixedIps are converted entry by entry through IpInfo ToModel. A null list stays
            // null.
            return new Port
            {
                Id = value.Id,
                NetworkId = value.NetworkId,
                PortSecurityEnabled = value.PortSecurityEnabled,
                SecurityGroupIds = value.SecurityGroupIds,
                FixedIps = value.FixedIps?.Select(e => e.ToModel()).ToArray(),
                MacAddress = value.MacAddress,
                Status = value.Status
            };
        }

        /// <summary>
        /// Mirrors the port ToModel path, with the same fields, so a Port survives a round trip
        /// through PortDto field for field.
        /// </summary>
        internal static PortDto ToDto(this Port value)
        {
            return new PortDto
            {
                PortDetails = value.ToDetailsDto()
            };
        }

        internal static PortDetailsDto ToDetailsDto(this Port value)
        {
            return new PortDetailsDto
            {
                Id = value.Id,
                NetworkId = value.NetworkId,
                PortSecurityEnabled = value.PortSecurityEnabled,
                SecurityGroupIds = value.SecurityGroupIds,
                FixedIps = value.FixedIps?.Select(e => e.ToDto()).ToArray(),
                MacAddress = value.MacAddress,
                Status = value.Status
            };
        }

        /// <summary>
        /// Deferred like the other IEnumerable lists. A null PortInterfaces list gives null.
        /// </summary>
        internal static IEnumerable<PortInterface>? ToModel(this PortInterfaceDetailsListDto value)
        {
            return value.PortInterfaces?.Select(e => e.ToModel());
        }

        /// <summary>
        /// A null DTO or null inner details gives null, as with ports.
        /// </summary>
        internal static PortInterface? ToModel(this PortInterfaceDto? value)
        {
            return value?.PortInterfaceDetails?.ToModel();
        }

        internal static PortInterface ToModel(this PortInterfaceDetailsDto value)
        {
            return new PortInterface
            {
                MacAddress = value.MacAddress,
                NetworkId = value.NetworkId,
                PortId = value.PortId,
                PortState = value.PortState,
            };
        }

        internal static PortInterfaceDto ToDto(this PortInterface value)
        {
            return new PortInterfaceDto
            {
                PortInterfaceDetails = value.ToDetailsDto()
            };
        }

        /// <summary>
        /// Copies the same four fields that ToModel reads, so the two directions stay symmetric.
        /// </summary>
        internal static PortInterfaceDetailsDto ToDetailsDto(this PortInterface value)
        {
            return new PortInterfaceDetailsDto
            {
                MacAddress = value.MacAddress,
                NetworkId = value.NetworkId,
                PortId = value.PortId,
                PortState = value.PortState,
            };
        }

        internal static IpInfo ToModel(this IpInfoDto value)
        {
            return new IpInfo
            {
                Ip = value.Ip,
                SubnetUuid = value.SubnetUuid,
            };
        }

        internal static IpInfoDto ToDto(this IpInfo value)
        {
            return new IpInfoDto
            {
                Ip = value.Ip,
                SubnetUuid = value.SubnetUuid,
            };
        }

        internal static IEnumerable<SecurityGroupDetails>? ToModel(this SecurityGroupDetailsListDto value)
        {
            // A deferred conversion. A null SecurityGroups list gives null.
            return value.SecurityGroups?.Select(e => e.ToModel());
        }

        internal static SecurityGroupDetails ToModel(this SecurityGroupDetailsDto value)
        {
            return new SecurityGroupDetails
            {
                Id = value.Id,
                Name = value.Name,
                ProjectId = value.ProjectId
            };
        }

        internal static IEnumerable<ServerGroupDetails>? ToModel(this ServerGroupDetailsListDto value)
        {
            // A deferred conversion. A null ServerGroups list gives null.
            return value.ServerGroups?.Select(e => e.ToModel());
        }

        internal static ServerGroupDetails ToModel(this ServerGroupDetailsDto value)
        {
            return new ServerGroupDetails
            {
                Id = value.Id,
                Name = value.Name,
                Members = value.Members
            };
        }

        internal static IEnumerable<VmDetails>? ToModel(this VmsDetailsListDto value)
        {
            // Each element goes through the VmDetailsDto overload. A null Vms list gives null.
            return value.Vms?.Select(e => e.ToModel());
        }

        internal static VmDetails? ToModel(this VmDto value)
        {
            // A missing VmDetails gives null instead of an empty model.
            return value.VmDetails?.ToModel();
        }

        /// <summary>
        /// Builds the create request. Scheduler hints are added only when the model has them;
        /// otherwise SchedulerHints stays null.
        /// </summary>
        internal static CreateVmDto ToDto(this VmDetails value)
        {
            return new CreateVmDto
            {
                VmDetails = value.ToDetailsDto(),
                SchedulerHints = value.SchedulerHints?.ToDto()
            };
        }

        internal static SchedulerHints ToModel(this SchedulerHintsDto value)
        {
            return new SchedulerHints
            {
                ServerGroup = value.ServerGroup
            };
        }

        internal static SchedulerHintsDto ToDto(this SchedulerHints value)
        {
            return new SchedulerHintsDto
            {
                ServerGroup = value.ServerGroup
            };
        }

        /// <summary>
        /// Reads response-side fields such as Uuid, HypervisorHostname, TenantId and Addresses.
        /// ToDetailsDto writes a different, request-side set, so a VmDetails read here does not
        /// carry FlavorRef, UserData, Networks or BlockDeviceMappings into a create request.
        /// </summary>
        internal static VmDetails ToModel(this VmDetailsDto value)
        {
            return new VmDetails
            {
                Uuid = value.Uuid,
                Name = value.Name,
                HypervisorHostname = value.HypervisorHostname,
                AvailabilityZone = value.AvailabilityZone,
                ServerGroupIds = value.ServerGroupIds,
                TenantId = value.TenantId,
                Status = value.Status.ToVmStatus(),
                Addresses = value.Addresses?.ToDictionary(e => e.Key, e => e.Value.Select(addr => addr.ToModel()).ToArray()),
                Metadata = value.Metadata?.ToModel()
            };
        }

        /// <summary>
        /// Only fields that creating a VM uses are written. Each nested list or object is converted
        /// only when present and is null otherwise.
        /// </summary>
        internal static CreateVmDetailsDto ToDetailsDto(this VmDetails value)
        {
            return new CreateVmDetailsDto
            {
                Name = value.Name,
                AvailabilityZone = value.AvailabilityZone,
                FlavorRef = value.FlavorRef,
                UserData = value.UserData,
                Networks = value.Networks?.Select(e => e.ToDto()).ToArray(),
                Metadata = value.Metadata?.ToDto(),
                BlockDeviceMappings = value.BlockDeviceMappings?.Select(e => e.ToDto()).ToArray()
            };
        }

        /// <summary>
        /// Enum fields are parsed through the block device tables. The other fields are copied
        /// unchanged.
        /// </summary>
        internal static BlockDeviceMapping ToModel(this BlockDeviceMappingDto value)
        {
            return new BlockDeviceMapping
            {
                Uuid = value.Uuid,
                BootIndex = value.BootIndex,
                DeleteOnTermination = value.DeleteOnTermination,
                VolumeSize = value.VolumeSize,
                VolumeType = value.VolumeType,
                SourceType = value.SourceType.ToBlockDeviceSourceType(),
                DestinationType = value.DestinationType.ToBlockDeviceDestinationType()
            };
        }

        /// <summary>
        /// Inverse of the ToModel above. Enums are turned back into API strings with the tables' To
        /// direction.
        /// </summary>
        internal static BlockDeviceMappingDto ToDto(this BlockDeviceMapping value)
        {
            return new BlockDeviceMappingDto
            {
                Uuid = value.Uuid,
                BootIndex = value.BootIndex,
                DeleteOnTermination = value.DeleteOnTermination,
                VolumeSize = value.VolumeSize,
                VolumeType = value.VolumeType,
                SourceType = value.SourceType.FromBlockDeviceSourceType(),
                DestinationType = value.DestinationType.FromBlockDeviceDestinationType()
            };
        }

        /// <summary>
        /// Reads both SvmTitle and NodeId from the response.
        /// </summary>
        internal static Metadata ToModel(this MetadataDto value)
        {
            return new Metadata
            {
                SvmTitle = value.SvmTitle,
                NodeId = value.NodeId
            };
        }

        /// <summary>
        /// Writes only SvmTitle, so NodeId goes from DTO to model but never from model to DTO.
        /// </summary>
        internal static MetadataDto ToDto(this Metadata value)
        {
            return new MetadataDto
            {
                SvmTitle = value.SvmTitle
            };
        }

        internal static VmNetwork ToModel(this VmNetworkDto value)
        {
            return new VmNetwork
            {
                PortId = value.PortId
            };
        }

        internal static VmNetworkDto ToDto(this VmNetwork value)
        {
            return new VmNetworkDto
            {
                PortId = value.PortId
            };
        }

        internal static Address ToModel(this AddressDto value)
        {
            return new Address
            {
                Ip = value.Ip,
                Version = value.Version
            };
        }

        internal static AddressDto ToDto(this Address value)
        {
            return new AddressDto
            {
                Ip = value.Ip,
                Version = value.Version
            };
        }

        internal static IEnumerable<VolumeTypeDetails>? ToModel(this VolumeTypesListDto value)
        {
            return value.VolumeTypes?.Select(e => e.ToModel());
        }

        internal static VolumeTypeDetails ToModel(this VolumeTypeDetailsDto value)
        {
            return new VolumeTypeDetails
            {
                Description = value.Description,
                Id = value.Id,
                Name = value.Name
            };
        }

        /// <summary>
        /// VolumeDetails is read without a null check, so the caller must pass a DTO whose
        /// VolumeDetails is set.
        /// </summary>
        internal static VolumeDetails ToModel(this VolumeDto value)
        {
            var containerValue = value.VolumeDetails;
            return new VolumeDetails
            {
                Id = containerValue.Id,
                ImageRef = containerValue.ImageRef,
                Name = containerValue.Name,
                Size = containerValue.Size,
                Status = containerValue.Status,
                VolumeType = containerValue.VolumeType,
                AvailabilityZone = containerValue.AvailabilityZone
            };
        }

        /// <summary>
        /// Wraps the same seven fields that ToModel reads in a new VolumeDetailsDto, so the two
        /// directions match.
        /// </summary>
        internal static VolumeDto ToDto(this VolumeDetails value)
        {
            return new VolumeDto
            {
                VolumeDetails = new VolumeDetailsDto
                {
                    Id = value.Id,
                    ImageRef = value.ImageRef,
                    Name = value.Name,
                    Size = value.Size,
                    Status = value.Status,
                    VolumeType = value.VolumeType,
                    AvailabilityZone = value.AvailabilityZone
                }
            };
        }

        internal static VmSecurityGroupDetails ToModel(this VmSecurityGroupDetailsDto value)
        {
            return new VmSecurityGroupDetails
            {
                Name = value.Name
            };
        }

        internal static VmSecurityGroupDetailsDto ToDto(this VmSecurityGroupDetails value)
        {
            return new VmSecurityGroupDetailsDto
            {
                Name = value.Name
            };
        }

        /// <summary>
        /// Builds an action body in which exactly one property is set to an empty, non-null string
        /// to mark the chosen action. Every other property keeps its VmActionDto default. For
        /// example, PauseRequest sets only Pause.
        /// </summary>
        internal static VmActionDto ToVmActionDto(this VirtualMachineRequestType value)
        {
            var result = new VmActionDto();

            switch (value)
            {
                case VirtualMachineRequestType.EnableRequest:
                    result.OsStart = string.Empty;
                    break;
                case VirtualMachineRequestType.DisableRequest:
                    result.OsStop = string.Empty;
                    break;
                case VirtualMachineRequestType.PauseRequest:
                    result.Pause = string.Empty;
                    break;
                case VirtualMachineRequestType.SuspendRequest:
                    result.Suspend = string.Empty;
                    break;
                // Any request type not listed above, including values added to the enum later,
                // throws rather than sending an empty action.
                default:
                    throw new ArgumentOutOfRangeException(nameof(VirtualMachineRequestType), value, null);
            }

            return result;
        }

        /// <summary>
        /// Turns a service type back into its catalog name. For example, Cinder gives "volume".
        /// ToServiceType also maps a catalog type such as "volumev3" to Cinder, so this direction
        /// always returns the base name without a suffix.
        /// </summary>
        internal static string ToOpenstackDescription(this ServiceType value)
        {
            string? description = null;

            switch (value)
            {
                case ServiceType.Cinder:
                    description = "volume";
                    break;

                case ServiceType.Glance:
                    description = "image";
                    break;

                case ServiceType.Neutron:
                    description = "network";
                    break;

                case ServiceType.Compute:
                    description = "compute";
                    break;

                case ServiceType.Keystone:
                    description = "identity";
                    break;

                // Types with no catalog name here, such as Unknown, throw
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(ServiceType), value, null);
            }

            return description;
        }

        private static ImageVisibilityType ToImageVisibilityType(this string value)
        {
            return ImageVisibilityTypeMapper.FromOrDefault(value);
        }

        private static BlockDeviceSourceType ToBlockDeviceSourceType(this string value)
        {
            return BlockDeviceSourceTypeMapper.FromOrDefault(value);
        }

        private static string FromBlockDeviceSourceType(this BlockDeviceSourceType value)
        {
            return BlockDeviceSourceTypeMapper.To(value);
        }

        private static BlockDeviceDestinationType ToBlockDeviceDestinationType(this string value)
        {
            return BlockDeviceDestinationTypeMapper.FromOrDefault(value);
        }

        private static string FromBlockDeviceDestinationType(this BlockDeviceDestinationType value)
        {
            return BlockDeviceDestinationTypeMapper.To(value);
        }

        private static VmStatus ToVmStatus(this string value)
        {
            return VmStatusMapper.FromOrDefault(value);
        }

        /// <summary>
        /// Unlike the mapper tables, this matches by prefix after converting the text to lower
        /// case. For example, "Volumev3" becomes "volumev3", which starts with "volume" and gives
        /// Cinder. A type such as "object-store" matches no prefix and gives Unknown.
        /// </summary>
        private static ServiceType ToServiceType(this string value)
        {
            // Null, empty or whitespace input gives Unknown before ToLowerInvariant could be
            // called on null.
            if (string.IsNullOrWhiteSpace(value))
                return ServiceType.Unknown;

            var loweredValue = value.ToLowerInvariant();

            // The prefixes are checked in this order with an ordinal comparison, and the first
            // match wins. None of them is a prefix of another, so the order does not change the
            // result.
            if (loweredValue.StartsWith("compute", StringComparison.Ordinal)) return ServiceType.Compute;
            if (loweredValue.StartsWith("network", StringComparison.Ordinal)) return ServiceType.Neutron;
            if (loweredValue.StartsWith("image", StringComparison.Ordinal)) return ServiceType.Glance;
            if (loweredValue.StartsWith("identity", StringComparison.Ordinal)) return ServiceType.Keystone;
            if (loweredValue.StartsWith("volume", StringComparison.Ordinal)) return ServiceType.Cinder;

            return ServiceType.Unknown;
        }

        private static EndpointInterfaceType ToInterfaceType(this string value)
        {
            return EndpointInterfaceTypeMapper.FromOrDefault(value);
        }

        private static ServiceRelationType ToServiceRelationType(this string value)
        {
            return ServiceRelationTypeMapper.FromOrDefault(value);
        }

        private static VersionStatusType ToVersionStatusType(this string value)
        {
            return VersionStatusTypeMapper.FromOrDefault(value);
        }

        /// <summary>
        /// Parses with the invariant culture, so the result does not depend on the machine's
        /// locale. A null or unparseable string makes TryParse fail and gives null.
        /// </summary>
        private static DateTime? ToNullableDateTime(string? datetime)
        {
            // With DateTimeStyles.None, a string carrying a zone offset or a trailing Z is parsed
            // as local time. ToUniversalTime then turns it back into UTC. A string without zone
            // information is parsed as Unspecified, which ToUniversalTime treats as local time
            // before converting.
            return DateTime.TryParse(datetime, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.None,
                out DateTime result)
                ? (DateTime?)result.ToUniversalTime()
                : null;
        }

        /// <summary>
        /// A flavor must meet all three configured minimums, except that a disk size of 0 passes
        /// the disk check. For example, with minimums of 40 GB disk, 4096 MB RAM and 2 vCPUs, a
        /// flavor with 0 GB disk, 8192 MB and 4 vCPUs passes. One with 20 GB disk fails.
        /// </summary>
        private static bool FlavorIsSuitableForDeploy(FlavorDetails flavor,
            IOpenstackSettingsProvider openstackSettingsProvider)
        {
            return (flavor.DiskInGigabytes >= openstackSettingsProvider.MinFlavorDiskInGigabytes ||
                flavor.DiskInGigabytes == 0) &&
                flavor.RamInMegabytes >= openstackSettingsProvider.MinFlavorRamInMegabytes &&
                flavor.VCpus >= openstackSettingsProvider.MinFlavorVCpus;
        }
    }
}
