/*
 * Extension methods that turn infrastructure, inventory, NSX, image and threat models into the web
 * API's transfer objects, plus one method going the other way that checks an NSX-T DTO and builds
 * connection settings from it. Enum values become strings through lookup tables in DtoMappings.
 * Methods that call TryGetStringValue throw ArgumentOutOfRangeException for an unmapped value; the
 * others hand the value to a table's From. Composite conversions call the smaller ToDto overloads,
 * and C# picks among them by the static type of the receiver, so V1 and V3 models can share one
 * method name. The inventory walk recurses through child objects and collects the requested VMs
 * and locations into two flat lists. Each object's conversion goes through AddNoThrow together
 * with a callback that logs a warning.
 */
using System;
using System.Collections.Generic;
using Common.Extensions;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization3.Core.InventoryAdapters;
using Daldario.Virtualization3.Core.InventoryAdapters.OpenStack;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Image;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.OpenStack;
using Daldario.Viis.Infrastructures.Dto;
using Daldario.Viis.Infrastructures.Dto.Image;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.OpenStack;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Xen;
using Daldario.Viis.Infrastructures.Dto.Inventory;
using Daldario.Viis.Infrastructures.Dto.Inventory.OpenStack;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.Viis.Infrastructures.Model.Threat;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Nsx;
using static Daldario.Viis.Infrastructures.WebApi.Converters.DtoMappings;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using OpenstackClient.Model;
using System.Linq;
using System.Text.Json;
using InfrastructureType = Daldario.Viis.Infrastructures.Model.InfrastructureType;
using InventoryObjectType = Daldario.Viis.Infrastructures.Dto.Inventory.InventoryObjectType;
using ModelInventoryObjectType = Daldario.Virtualization.Models.Inventory.InventoryObjectType;

namespace Daldario.Viis.Infrastructures.WebApi.Converters;

internal static partial class ModelToDtoConverter
{
    #region Infrastructure.V1

    /// <summary>
    /// Builds the V1 view from a single Infrastructure model; the user name comes from the model's
    /// account.
    /// </summary>
    public static InfrastructureDtoV1 ToDto(this Infrastructure infrastructure)
    {
        // A null Version becomes an empty string, so clients always get a string there. The period
        // is cast from double to int, which truncates: an UpdatePeriod of 90.7 seconds is reported
        // as 90.
        var result = new InfrastructureDtoV1
        {
            Id = infrastructure.Id.ToString(),
            Type = infrastructure.Type.ToDto(),
            Address = infrastructure.Address.ToString(),
            Name = infrastructure.Name,
            Version = infrastructure.Version ?? string.Empty,
            Username = infrastructure.Account.Name,
            Status = infrastructure.Status.ToDto(),
            ConnectionError = infrastructure.ConnectionError.ToDto(),
            UpdatePeriodSeconds = (int)infrastructure.UpdatePeriod.TotalSeconds,
            Edition = infrastructure.Edition
        };

        // Domain and Protocol are filled only for OpenStack platforms, and other types leave them
        // at their defaults. The cast below throws InvalidCastException if an OpenStack
        // infrastructure carries settings of another type.
        if (infrastructure.Type.IsOpenStackPlatform())
        {
            result.Domain = infrastructure.Account.Domain;
            result.Protocol = ((OpenStackSpecificSettings)infrastructure.SpecificSettings).Protocol;
        }

        return result;
    }

    public static InfrastructureWarningDtoV1 ToDto(this InfrastructureWarning infrastructureWarning)
    {
        return new InfrastructureWarningDtoV1
        {
            WarningType = infrastructureWarning.WarningType.ToDto(),
            Timestamp = infrastructureWarning.Timestamp
        };
    }

    /// <summary>
    /// Overload for the V1 ConnectionError enum. V3 problem codes use a separate type and table,
    /// further down.
    /// </summary>
    public static string ToDto(this ConnectionError value)
    {
        return DtoToConnectionErrorV1.From(value);
    }

    public static string ToDto(this ConnectionStatus value)
    {
        return DtoToConnectionStatusV1.From(value);
    }

    # endregion

    #region NSX

    /// <summary>
    /// Validation runs first and throws on bad input, so no settings object is built from invalid
    /// data. The type is always set to NsxType.NsxT, whatever the DTO describes.
    /// </summary>
    public static NsxConnectionSettings ToModel(this NsxTConnectionInfoDto dto, IComponentLogger logger)
    {
        NsxDtoValidator.ThrowIfInvalidNsxTSettings(dto, logger);
        return new NsxConnectionSettings
        {
            Type = NsxType.NsxT,
            Address = dto.Address,
            Username = dto.Username,
            Password = dto.Password
        };
    }

    # endregion

    #region Infrastructure.V3

    /// <summary>
    /// The V3 view merges two sides of one adapter: the deploy side (InfrastructureForDeploy)
    /// supplies DisplayName, the admin account and the admin connection state. The balancing side
    /// (InfrastructureForBalancing.Model) supplies Name, Version, Edition, the read-only account
    /// and the read-only status.
    /// </summary>
    public static InfrastructureDto ToDto(this IInfrastructureAdapter infrastructure)
    {
        // As in V1, a null Version is sent as an empty string, and UpdatePeriod is truncated to
        // whole seconds.
        var result = new InfrastructureDto
        {
            Id = infrastructure.Id.ToString(),
            Type = infrastructure.Type.ToDto(),
            Address = infrastructure.Address.ToString(),
            Name = infrastructure.InfrastructureForBalancing.Model.Name,
            DisplayName = infrastructure.InfrastructureForDeploy.InfrastructureInfo.Name,
            Version = infrastructure.InfrastructureForBalancing.Model.Version ?? string.Empty,
            Edition = infrastructure.InfrastructureForBalancing.Model.Edition,
            Accounts = new InfrastructureAccountsDto
            {
                AdminAccount = new InfrastructureAdminAccountDto
                {
                    Domain = infrastructure.InfrastructureForDeploy.InfrastructureInfo.Account.Domain,
                    Name = infrastructure.InfrastructureForDeploy.InfrastructureInfo.Account.Name
                },
                ReadOnlyAccount = new InfrastructureReadOnlyAccountDto
                {
                    Domain = infrastructure.InfrastructureForBalancing.Model.Account.Domain,
                    Name = infrastructure.InfrastructureForBalancing.Model.Account.Name
                }
            },
            ConnectionInfo = new ConnectionInfoDto
            {
                AdminConnectionInfo = infrastructure.InfrastructureForDeploy.InfrastructureInfo.ConnectionInfo.ToDto(),
                ReadonlyConnectionInfo = new ReadonlyConnectionInfoDto
                {
                    Status = infrastructure.InfrastructureForBalancing.Model.Status.ToDto(),
                    Error = infrastructure.InfrastructureForBalancing.Model.ConnectionError.ToDto(),
                    UpdatePeriod = (int)infrastructure.InfrastructureForBalancing.Model.UpdatePeriod.TotalSeconds,
                }
            }
        };

        // OpenStack is tested before Xen, so the Xen branch runs only for non-OpenStack types. A
        // platform matching neither check gets no platform-specific connection details.
        if (infrastructure.Type.IsOpenStackPlatform())
        {
            result.FillSpecificOpenstackInfo(infrastructure);
        }
        else if (infrastructure.Type.IsXenPlatform())
        {
            result.FillSpecificXenInfo(infrastructure);
        }

        return result;
    }

    /// <summary>
    /// Runs the full ToDto conversion, including the platform-specific details, and then clears
    /// only the identifier.
    /// </summary>
    public static InfrastructureDto ToTestConnectionDto(this IInfrastructureAdapter infrastructure)
    {
        var result = infrastructure.ToDto();
        // The null-forgiving operator only silences the nullable warning; Id really is null at
        // runtime.
        result.Id = null!; // We don't need ID here

        return result;
    }

    #endregion

    /// <summary>
    /// An unmapped warning type throws ArgumentOutOfRangeException carrying the offending value, so
    /// the whole warning conversion fails rather than producing an empty string.
    /// </summary>
    public static string ToDto(this InfrastructureWarningType infrastructureWarning)
    {
        if (!DtoMappings.DtoInfrastructureWarningTypeMapper.TryGetStringValue(infrastructureWarning,
                out var result))
        {
            throw new ArgumentOutOfRangeException(nameof(infrastructureWarning), infrastructureWarning,
                "Unknown infrastructure warning");
        }

        return result;
    }

    /// <summary>
    /// The receiver is the aliased model InfrastructureType from
    /// Daldario.Viis.Infrastructures.Model.
    /// </summary>
    public static string ToDto(this InfrastructureType infrastructureType)
    {
        return DtoToInfrastructureType.From(infrastructureType);
    }

    #region Specific Infrastructure.V3

    internal static OpenStackSpecificSettingsDto ToDto(this OpenStackSpecificSettings settings)
    {
        return new OpenStackSpecificSettingsDto
        {
            Protocol = settings.Protocol,
            RegionId = settings.RegionId,
        };
    }

    /// <summary>
    /// Converts the deploy-side connection state. Status and Error are mapped through the V3
    /// overloads below, and AdditionalMessage is copied unchanged.
    /// </summary>
    internal static AdminConnectionInfoDto ToDto(
        this Virtualization3.Interfaces.Models.Infrastructure.ConnectionInfo connectionInfo)
    {
        return new AdminConnectionInfoDto
        {
            Status = connectionInfo.ConnectionStatus.ToDto(),
            Error = connectionInfo.ProblemCode.ToDto(),
            ErrorMessage = connectionInfo.AdditionalMessage
        };
    }

    /// <summary>
    /// Errors holds one mapped string per missing service, or null when MissingServices is null.
    /// Endpoints is keyed by the mapped service-type string. ToDictionary throws ArgumentException
    /// if two service types map to the same string.
    /// </summary>
    internal static OpenStackRegionDto ToDto(
        this Virtualization3.Interfaces.Models.Infrastructure.OpenStackRegion openStackRegion)
    {
        var regionErrors = openStackRegion?.MissingServices?
            .Select(x => x.ToRegionErrorDto())
            .ToArray();

        var result = new OpenStackRegionDto
        {
            Id = openStackRegion.Id, 
            Errors = regionErrors,
            Endpoints = openStackRegion.Endpoints.ToDictionary(
                x => x.Key.ToServiceTypeDto(),
                x => x.Value.Select(e => e.ToDto()).ToArray()
            )
        };

        return result;
    }

    /// <summary>
    /// Same mapping as the overload above, applied to the older Virtualization.Models region type.
    /// </summary>
    internal static OpenStackRegionDto ToDto(this Virtualization.Models.OpenStackRegion openStackRegion)
    {
        var regionErrors = openStackRegion?.MissingServices?
            .Select(x => x.ToRegionErrorDto())
            .ToArray();

        var result = new OpenStackRegionDto
        {
            Id = openStackRegion.Id,
            Errors = regionErrors,
            Endpoints = openStackRegion.Endpoints.ToDictionary(
                x => x.Key.ToServiceTypeDto(),
                x => x.Value.Select(e => e.ToDto()).ToArray()
            )
        };

        return result;
    }

    internal static InfrastructureServiceDto ToDto(
        this Virtualization3.Interfaces.Models.Infrastructure.InfrastructureService service)
    {
        var result = new InfrastructureServiceDto
        {
            Address = service.Address.ToString(),
            Protocol = service.Protocol,
            Version = service.Version,
            ConnectionStatus = service.ConnectionStatus.ToDto(),
            ConnectionError = service.ProblemCode.ToDto(),
        };

        return result;
    }

    /// <summary>
    /// Unlike the V3 overload above, this one reads ConnectionError instead of ProblemCode.
    /// </summary>
    internal static InfrastructureServiceDto ToDto(
        this Virtualization.Models.InfrastructureService service)
    {
        var result = new InfrastructureServiceDto
        {
            Address = service.Address.ToString(),
            Protocol = service.Protocol,
            Version = service.Version,
            ConnectionStatus = service.ConnectionStatus.ToDto(),
            ConnectionError = service.ConnectionError.ToDto(),
        };

        return result;
    }

    /// <summary>
    /// V3 problem codes are a different enum from the V1 ConnectionError, so this overload uses its
    /// own table.
    /// </summary>
    internal static string ToDto(
        this Virtualization3.Interfaces.Models.Infrastructure.ConnectionProblemCode value)
    {
        return DtoToConnectionProblemCodeV3.From(value);
    }

    internal static string ToDto(this Virtualization3.Interfaces.Models.Infrastructure.ConnectionStatus value)
    {
        return DtoToConnectionStatusV3.From(value);
    }

    /// <summary>
    /// The same ServiceType can produce two different strings: this table names endpoint keys, and
    /// ToRegionErrorDto's table names missing-service errors.
    /// </summary>
    internal static string ToServiceTypeDto(this ServiceType serviceType)
    {
        return DtoToOpenStackServiceTypeMapper.From(serviceType);
    }

    internal static string ToRegionErrorDto(this ServiceType serviceType)
    {
        return RegionErrorDtoToOpenStackServiceTypeMapper.From(serviceType);
    }

    /// <summary>
    /// Needs both AdminConnectionInfo and ReadonlyConnectionInfo to exist already; ToDto creates
    /// them before calling this method. Each side gets its own XenConnectionDetailsDto stored as a
    /// JSON element, so the shared DTO field can hold platform-specific shapes.
    /// </summary>
    internal static void FillSpecificXenInfo(this InfrastructureDto dto, IInfrastructureAdapter infrastructure)
    {
        // If the deploy-side details are not XenConnectionDetails, the 'as' cast yields null. A
        // details object with a null PrimaryServerAddress is still serialized.
        dto.ConnectionInfo.AdminConnectionInfo.ConnectionDetails = new XenConnectionDetailsDto
        {
            PrimaryServerAddress =
                (infrastructure.InfrastructureForDeploy.InfrastructureInfo.ConnectionInfo.ConnectionDetails as
                    Virtualization3.Interfaces.Models.Infrastructure.XenConnectionDetails)?.PrimaryServerAddress
        }.SerializeToJsonElement();

        // The read-only side casts to the other XenConnectionDetails type, the one from the
        // Virtualization.Models namespaces, taken from the balancing model.
        dto.ConnectionInfo.ReadonlyConnectionInfo.ConnectionDetails = new XenConnectionDetailsDto
        {
            PrimaryServerAddress =
                (infrastructure.InfrastructureForBalancing.Model.ConnectionDetails as XenConnectionDetails)
                ?.PrimaryServerAddress
        }.SerializeToJsonElement();
    }

    #endregion

    #region Inventory

    /// <summary>
    /// Walks the subtree under model and returns flat lists of every requested VM and location at
    /// any depth. Traversal and output are independent. For example, with only VM requested, a
    /// domain holding a project holding VMs emits neither the domain nor the project, but both are
    /// still descended into, so the project's VMs end up in Vms.
    /// </summary>
    public static ObjectsDto ToDto(this Virtualization3.Interfaces.IInventoryObject model,
        InventoryObjectType[] requestedTypes, 
        InventoryOutputType requestedOutputType, 
        IComponentLogger logger)
    {
        // ToList copies the child locations, so the AddRange below does not change the model's own
        // collection.
        var next = model.ChildLocations.Value.ToList();
        // VMs join the walk only when SVM or VM is requested. Otherwise they are neither emitted
        // nor descended into.
        if (requestedTypes.Contains(InventoryObjectType.SVM) ||
            requestedTypes.Contains(InventoryObjectType.VM))
        {
            next.AddRange(model.ChildVms.Value);
        }

        var result = new ObjectsDto
        {
            Vms = new List<VmDto>(),
            Locations = new List<VmLocationDto>()
        };

        foreach (var child in next)
        {
            // The switch decides only whether this child itself is emitted. A type not listed
            // here, or a child whose runtime class does not match the pattern, adds nothing itself
            // but is still recursed into below.
            switch (child.Type)
            {
                case ModelInventoryObjectType.Host:
                    if (requestedTypes.Contains(InventoryObjectType.Host) && child is HostAdapter host)
                    {
                        // The conversion is handed over as a delegate, together with a handler
                        // that logs a warning with the exception.
                        result.Locations.AddNoThrow(() => host.ToDto(requestedOutputType),
                            ex => logger.Warn(ex, "Cannot load location (host)"));
                    }

                    break;

                case ModelInventoryObjectType.Project:
                    if (requestedTypes.Contains(InventoryObjectType.OpenstackProject) &&
                        child is ProjectAdapter project)
                    {
                        result.Locations.AddNoThrow(() => project.ToDto(requestedOutputType),
                            ex => logger.Warn(ex, "Cannot load location (openstack project)"));
                    }

                    break;

                case ModelInventoryObjectType.Domain:
                    if (requestedTypes.Contains(InventoryObjectType.OpenstackDomain) &&
                        child is DomainAdapter domain)
                    {
                        // Domains are emitted without resources, because their ToDto takes no
                        // output type.
                        result.Locations.AddNoThrow(() => domain.ToDto(),
                            ex => logger.Warn(ex, "Cannot load location (openstack domain)"));
                    }

                    break;

                case ModelInventoryObjectType.VirtualMachine:
                    // When both SVM and VM are requested, an SVM is caught here and a regular VM
                    // by the next check. The IsSvm tests keep the two groups apart.
                    if (requestedTypes.Contains(InventoryObjectType.SVM) &&
                        child is VirtualMachineAdapter svm && svm.IsSvm)
                    {
                        result.Vms.AddNoThrow(() => svm.ToDto(requestedOutputType),
                            ex => logger.Warn(ex, "Cannot load svm"));
                        // This break leaves only the switch, so the recursion below still runs for
                        // the SVM.
                        break;
                    }

                    if (requestedTypes.Contains(InventoryObjectType.VM) &&
                        child is VirtualMachineAdapter vm && !vm.IsSvm)
                    {
                        result.Vms.AddNoThrow(() => vm.ToDto(requestedOutputType),
                            ex => logger.Warn(ex, "Cannot load vm"));
                    }

                    break;
            }

            // Recursion uses the same requested types and output type, and the subtree's lists are
            // appended after the child's own entry. A parent therefore appears before its
            // descendants.
            var childObjects = child.ToDto(requestedTypes, requestedOutputType, logger);
            result.Vms.AddRange(childObjects.Vms);
            result.Locations.AddRange(childObjects.Locations);
        }

        return result;
    }

    /// <summary>
    /// A null requestedOutputType, or any value other than DetailedInfo, leaves Resources unset.
    /// Only the summary fields are sent.
    /// </summary>
    public static VmLocationDto ToDto(this HostAdapter model, 
        InventoryOutputType? requestedOutputType = InventoryOutputType.DetailedInfo)
    {
        // Reading ParentObjectId.Id requires a parent identifier, and throws
        // NullReferenceException for an object without one.
        var vmLocationDto = new VmLocationDto
        {
            Id = model.Id.Id,
            Name = model.DisplayName,
            Type = InventoryObjectType.Host.ToDto(),
            ParentId = model.Id.ParentObjectId.Id,
            State = model.HypervisorState.Value.ToDto()
        };

        if (requestedOutputType == InventoryOutputType.DetailedInfo)
        {
            vmLocationDto.Resources = new CommonVmLocationResourcesDto
            {
                Networks = model.Networks.Value.Select(x => x.ToDto()).ToArray(),
                Storages = model.Disks.Value.Select(x => x.ToDto()).ToArray()
            };
        }

        return vmLocationDto;
    }

    /// <summary>
    /// Detailed output for a project lists six OpenStack resource kinds. Each one is converted
    /// through the matching details overload further down.
    /// </summary>
    public static VmLocationDto ToDto(this ProjectAdapter project,
        InventoryOutputType? requestedOutputType = InventoryOutputType.DetailedInfo)
    {
        var vmLocationDto = new VmLocationDto
        {
            Id = project.Id.Id,
            Name = project.DisplayName,
            Type = InventoryObjectType.OpenstackProject.ToDto(),
            ParentId = project.Id.ParentObjectId.Id,
            State = project.State.ToDto(),
        };

        if (requestedOutputType == InventoryOutputType.DetailedInfo)
        {
            vmLocationDto.Resources = new OpenStackVmLocationResourcesDto
            {
                Networks = project.Networks.Value.Select(x => x.ToDto()).ToArray(),
                VolumeTypes = project.VolumeTypes.Value.Select(x => x.ToDto()).ToArray(),
                Flavors = project.Flavors.Value.Select(x => x.ToDto()).ToArray(),
                ServerGroups = project.ServerGroups.Value.Select(x => x.ToDto()).ToArray(),
                SecurityGroups = project.SecurityGroups.Value.Select(x => x.ToDto()).ToArray(),
                AvailabilityZones = project.AvailabilityZones.Value.Select(x => x.ToDto()).ToArray()
            };
        }

        return vmLocationDto;
    }

    public static VmLocationDto ToDto(this DomainAdapter domain)
    {
        return new VmLocationDto
        {
            Id = domain.Id.Id,
            Name = domain.DisplayName,
            Type = InventoryObjectType.OpenstackDomain.ToDto(),
            ParentId = domain.Id.ParentObjectId.Id,
            State = domain.State.ToDto(),
        };
    }

    public static NetworkDto ToDto(this IVirtualNetwork model)
    {
        var networkDto = new NetworkDto
        {
            Id = model.Id,
            Name = model.Name,
        };

        return networkDto;
    }

    public static StorageDto ToDto(this IVirtualDisk model)
    {
        var storageDto = new StorageDto
        {
            Id = model.Id,
            Name = model.Name,
            FreeSpace = model.FreeSpace
        };

        return storageDto;
    }

    /// <summary>
    /// SvmVersion is null when the model has no version. The state is mapped through
    /// DtoToVirtualMachineState.
    /// </summary>
    public static VmDto ToDto(this VirtualMachineAdapter model, InventoryOutputType? requestedOutputType = InventoryOutputType.DetailedInfo)
    {
        var vmDto = new VmDto
        {
            Id = model.Id.Id,
            Name = model.DisplayName,
            ParentId = model.Id.ParentObjectId.Id,
            IsSvm = model.IsSvm,
            SvmVersion = model.SvmVersion?.ToString(),
            State = model.State.Value.ToDto()
        };

        if (requestedOutputType == InventoryOutputType.DetailedInfo)
        {
            // Adapters with no attached network, or with a blank network id, are dropped. For
            // example, three adapters where one has a null AttachedNetwork produce a two-element
            // array.
            vmDto.NetworkAdapters = model.NetworkAdapters.Value
                .Where(networkAdapter => !string.IsNullOrWhiteSpace(networkAdapter.AttachedNetwork?.Id))
                .Select(networkAdapter =>
                {
                    // The check depends only on model, so every adapter of one VM is emitted in
                    // the same shape. Each is serialized to a JSON element, which lets the array
                    // hold either adapter shape.
                    if (model is OpenStackVirtualMachineAdapter openStackVirtualMachineAdapter)
                    {
                        var networkAdapterDto = new OpenStackVmNetworkAdapterDto
                        {
                            Id = networkAdapter.AttachedNetwork.Id,
                            Name = networkAdapter.AttachedNetwork.Name
                        };

                        // Security groups are looked up by the attached network's id. If the id is
                        // missing from the map, SecurityGroups is left at its default.
                        if (openStackVirtualMachineAdapter.NetworkIdToSecurityGroups.Value.TryGetValue(
                                networkAdapter.AttachedNetwork.Id, out var securityGroups))
                        {
                            networkAdapterDto.SecurityGroups = securityGroups
                                .Select(securityGroup => securityGroup.ToDto())
                                .ToArray();
                        }

                        return networkAdapterDto.SerializeToJsonElement();
                    }
                   
                    var result = new VmNetworkAdapterDto
                    {
                        Id = networkAdapter.AttachedNetwork.Id,
                        Name = networkAdapter.AttachedNetwork.Name
                    };

                    return result.SerializeToJsonElement();
                })
                .ToArray();
        }

        return vmDto;
    }

    public static AvailabilityZoneDto ToDto(this AvailabilityZoneDetails model)
    {
        var azDto = new AvailabilityZoneDto
        {
            Name = model.ZoneName,
        };

        return azDto;
    }

    public static VolumeTypeDto ToDto(this VolumeTypeDetails model)
    {
        var volumeTypeDto = new VolumeTypeDto
        {
            Id = model.Id,
            Name = model.Name
        };

        return volumeTypeDto;
    }

    public static FlavorDto ToDto(this FlavorDetails model)
    {
        var flavorDto = new FlavorDto
        {
            Id = model.Id,
            Name = model.Name,
            VCpus = model.VCpus,
            RamInMegabytes = model.RamInMegabytes,
            DiskInGigabytes = model.DiskInGigabytes,
            SuitableForSvmVersions = model.SuitableForSvmVersions?
                .Select(x => x.ToString())
                .ToArray() ?? Array.Empty<string>()
        };

        return flavorDto;
    }

    public static ServerGroupDto ToDto(this ServerGroupDetails model)
    {
        var serverGroupDto = new ServerGroupDto
        {
            Id = model.Id,
            Name = model.Name,
        };
        
        return serverGroupDto;
    }

    public static SecurityGroupDto ToDto(this SecurityGroupDetails model)
    {
        return new SecurityGroupDto
        {
            Id = model.Id,
            Name = model.Name
        };
    }

    /// <summary>
    /// Produces the same NetworkDto shape as the IVirtualNetwork overload above.
    /// </summary>
    public static NetworkDto ToDto(this OpenStackVirtualNetwork model)
    {
        var networkDto = new NetworkDto
        {
            Id = model.Id,
            Name = model.Name,
        };

        return networkDto;
    }

    /// <summary>
    /// Each property key goes through the PropertyKey overload. One unmapped key throws and fails
    /// the whole object.
    /// </summary>
    public static InventoryObjectDto ToDto(this InventoryObject inventoryObject)
    {
        var result = new InventoryObjectDto
        {
            Id = inventoryObject.Id,
            ParentId = inventoryObject.ParentId,
            Type = inventoryObject.Type.ToDto()
        };

        foreach (var property in inventoryObject.Properties)
        {
            result.Properties.Add(new PropertyDto
            {
                Name = property.Key.ToDto(),
                Value = property.Value
            });
        }

        return result;
    }

    public static InventoryUpdateDto ToDto(this Updates updates)
    {
        var result = new InventoryUpdateDto
        {
            NextUpdateVersion = updates.NextUpdateVersion
        };

        // Add goes to AddObjects and Modify to ModifyObjects; an unknown operation throws
        // and discards the whole update batch.
        foreach (var update in updates.Items)
        {
            switch (update.Operation)
            {
                case OperationType.Add:
                    result.AddObjects.Add(update.Object.ToDto());
                    break;

                case OperationType.Modify:
                    result.ModifyObjects.Add(update.Object.ToDto());
                    break;

                // Deleted objects are converted with the same full ToDto as added ones, so
                // RemoveObjects entries carry type and properties as well as ids.
                case OperationType.Delete:
                    result.RemoveObjects.Add(update.Object.ToDto());
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(update.Operation), update.Operation,
                        "Unknown inventory update operation");
            }
        }

        return result;
    }

    /// <summary>
    /// A full snapshot is sent as an update made only of additions: each object in the snapshot
    /// goes to AddObjects, and ModifyObjects and RemoveObjects stay as constructed.
    /// </summary>
    public static InventoryUpdateDto ToDto(this FullInventory fullInventory)
    {
        var result = new InventoryUpdateDto
        {
            NextUpdateVersion = fullInventory.Version
        };
        // Only the values of Objects are converted; the keys are not sent.
        result.AddObjects.AddRange(fullInventory.Objects.Select(i => i.Value.ToDto()));
        return result;
    }

    public static string ToDto(this PropertyKey propertyKey)
    {
        if (!DtoMappings.DtoPropertyKeyMapper.TryGetStringValue(propertyKey, out var result))
        {
            throw new ArgumentOutOfRangeException(nameof(propertyKey), propertyKey, "Unknown property key");
        }

        return result;
    }

    /// <summary>
    /// Overload for the model's inventory object type. The one below takes the DTO enum of the same
    /// name and uses a different table.
    /// </summary>
    public static string ToDto(this ModelInventoryObjectType inventoryObject)
    {
        if (!DtoMappings.DtoInventoryObjectTypeMapper.TryGetStringValue(inventoryObject, out var result))
        {
            throw new ArgumentOutOfRangeException(nameof(inventoryObject), inventoryObject, "Unknown inventory object");
        }

        return result;
    }    
    
    public static string ToDto(this InventoryObjectType inventoryObject)
    {
        if (!DtoMappings.DtoToInventoryObjectType.TryGetStringValue(inventoryObject, out var result))
        {
            throw new ArgumentOutOfRangeException(nameof(inventoryObject), inventoryObject, "Unknown object type");
        }

        return result;
    }

    public static string ToDto(this VirtualMachineState model)
    {
        return DtoToVirtualMachineState.From(model);
    }

    public static string ToDto(this Hypervisors.Core.HypervisorState model)
    {
        return DtoToVmLocationState.From(model);
    }

    #endregion

    /// <summary>
    /// Password is not copied, so the settings go out with only type, address and user name.
    /// </summary>
    public static NsxConnectionInfoDto ToDtoV3(this NsxConnectionSettings model)
    {
        return new NsxConnectionInfoDto
        {
            Type = model.Type.ToDto(),
            Address = model.Address,
            Username = model.Username
        };
    }

    public static string ToDto(this NsxType type)
    {
        if (!DtoMappings.DtoToNsxType.TryGetStringValue(type, out var result))
        {
            throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown NSX type");
        }

        return result;
    }

    public static string ToDto(this NsxTestConnectionStatus status)
    {
        if (!DtoMappings.DtoToNsxTestConnectionStatusV3.TryGetStringValue(status, out var result))
        {
            throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown status");
        }

        return result;
    }

    #region Image

    /// <summary>
    /// Each image is converted on its own through the overload below, and the output keeps the
    /// array's order.
    /// </summary>
    public static SvmImageListDto ToDto(this SvmImageInfo[] model)
    {
        return new SvmImageListDto
        {
            SvmImages = model.Select(x => x.ToDto()).ToArray(),
        };
    }

    /// <summary>
    /// A null ManifestInfo or RegisteredForHypervisors gives a null field, not an empty one.
    /// </summary>
    public static SvmImageDto ToDto(this SvmImageInfo model)
    {
        var result = new SvmImageDto
        {
            Id = model.Id,
            ManifestInfo = model.ManifestInfo?.ToDto(),
            RegisteredForHypervisors = model.RegisteredForHypervisors?.Select(x => x.ToDto()).ToArray(),
        };

        return result;
    }

    public static SvmImageManifestDto ToDto(this SvmImageManifestInfo model)
    {
        // The vendor map keeps the source keys as they are and converts only the values. A null
        // map gives a null field.
        var result = new SvmImageManifestDto
        {
            Size = model.ImageSize,
            SvmVersion = model.SvmVersion.ToString(),
            LanguageToVendorInfo = model.LanguageToVendorInfo
                ?.ToDictionary(x => x.Key, x => x.Value.ToDto())
        };

        return result;
    }

    public static SvmImageVendorDto ToDto(this SvmImageVendorInfo model)
    {
        var result = new SvmImageVendorDto
        {
            ProductName = model.ProductName,
            VendorName = model.VendorName,
            Description = model.Description,
            Publisher = model.Publisher
        };

        return result;
    }

    public static SvmImageRegisterForHypervisorDto ToDto(this SvmImageRegisterForHypervisorInfo model)
    {
        var result = new SvmImageRegisterForHypervisorDto
        {
            Type = model.Type.ToDto()
        };

        return result;
    }

    #endregion

    #region Threat

    /// <summary>
    /// new DateTimeOffset(DateTime) takes its offset from the timestamp's Kind: zero for Utc, the
    /// local offset for Local or Unspecified. ToUnixTimeSeconds then drops fractions. For example,
    /// a UTC time 90.9 seconds after the Unix epoch becomes 90.
    /// </summary>
    public static ThreatDto ToDto(this Threat threat)
    {
        var dateTimeOffset = new DateTimeOffset(threat.Timestamp);
        return new ThreatDto
        {
            Type = threat.Type.ToDto(),
            Timestamp = dateTimeOffset.ToUnixTimeSeconds(),
        };
    }

    /// <summary>
    /// An unmapped threat type throws, so ToDto above fails for that threat instead of sending a
    /// partial object.
    /// </summary>
    public static string ToDto(this ThreatType threatType)
    {
        if (!DtoMappings.DtoThreatTypeMapper.TryGetStringValue(threatType, out var result))
        {
            throw new ArgumentOutOfRangeException(nameof(threatType), threatType, "Unknown threat type");
        }

        return result;
    }

    #endregion
}
