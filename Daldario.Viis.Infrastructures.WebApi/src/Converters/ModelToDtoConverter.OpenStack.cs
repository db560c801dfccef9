/*
 * Puts the region list of each of an infrastructure's two connections into its DTO as a serialized
 * JSON element.
 */
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.OpenStack;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.VIIS.Serialization;

namespace Daldario.Viis.Infrastructures.WebApi.Converters;

internal static partial class ModelToDtoConverter
{
    /// <summary>
    /// The OpenStack counterpart of FillSpecificXenInfo: the regions of each side's connection
    /// details; details of another type give no regions.
    /// </summary>
    internal static void FillSpecificOpenstackInfo(this InfrastructureDto dto, IInfrastructureAdapter infrastructure)
    {
        // The admin side reads the deploy connection's Virtualization3 model. Details of another
        // type, or with no regions, leave Regions null, but an object is still serialized.
        dto.ConnectionInfo.AdminConnectionInfo.ConnectionDetails = new OpenStackConnectionDetailsDto
        {
            Regions = (infrastructure.InfrastructureForDeploy.InfrastructureInfo.ConnectionInfo.ConnectionDetails as
                Virtualization3.Interfaces.Models.Infrastructure.OpenStackConnectionDetails)?.Regions?.Select(region => region.ToDto()).ToArray()
        }.SerializeToJsonElement();

        // The readonly side reads the balancing connection's Virtualization model. Its
        // OpenStackConnectionDetails is a different type, so it needs a cast of its own.
        dto.ConnectionInfo.ReadonlyConnectionInfo.ConnectionDetails = new OpenStackConnectionDetailsDto
        {
            Regions = (infrastructure.InfrastructureForBalancing.Model.ConnectionDetails as
                Virtualization.Models.OpenStackConnectionDetails)?.Regions?.Select(region => region.ToDto()).ToArray()
        }.SerializeToJsonElement();
    }
}
