/*
 * Describes one OpenStack region by its id, its errors and its endpoints grouped by string key.
 * Both the errors and the endpoints name ServiceType through WrappingEnum, and each names its own
 * converter class.
 */
using Common.Attributes;

using OpenstackClient.Model;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.OpenStack
{
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global",
        Justification = "Model class. Unit tests should pass")]
    public class OpenStackRegionDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// Each entry is a string tied to ServiceType through the region-error mapper named in the
        /// attribute; the flags mark it as written but not read.
        /// </summary>
        [JsonPropertyName("errors")]
        [PropertyMetadata(all: false, read: false, write: true)]
        [WrappingEnum(typeof(ServiceType), converterClassName:
            "Daldario.Viis.Infrastructures.WebApi.Converters.DtoMappings.RegionErrorDtoToOpenStackServiceTypeMapper")]
        public string[] Errors { get; set; }

        /// <summary>
        /// Each string key holds an array of service DTOs; this field uses a different mapper class
        /// from Errors.
        /// </summary>
        [JsonPropertyName("endpoints")]
        [WrappingEnum(typeof(ServiceType), converterClassName:
            "Daldario.Viis.Infrastructures.WebApi.Converters.DtoMappings.DtoToOpenStackServiceTypeMapper")]
        public Dictionary<string, InfrastructureServiceDto[]> Endpoints { get; set; }
    }
}
