/*
 * Defines the JSON shapes of list responses: each list result derives from ResultDtoBase, which
 * holds an optional total count, and overrides the abstract Items array to bind it to that
 * response's own property name, such as "hosts" or "vms". ObjectInfoBase holds a URN typed to a
 * specific Urn subclass.
 */
using System.Text.Json.Serialization;
using Daldario.Virtualization.Huawei.Dto.Urn;

namespace Daldario.Virtualization.Huawei.Dto
{
    public class VersionListResultDto : ResultDtoBase<VersionDto>
    {
        [JsonPropertyName("versions")]
        public override VersionDto[]? Items { get; set; }
    }

    public class HostListResultDto : ResultDtoBase<HostInfoDto>
    {
        [JsonPropertyName("hosts")]
        public override HostInfoDto[]? Items { get; set; }
    }

    public class ObjectInfoBase<T>
        where T : Urn.Urn
    {
        [JsonPropertyName("urn")]
        public T? Urn { get; set; }
    }

    public abstract class ResultDtoBase<T>
    {
        [JsonPropertyName("total")]
        public int? Total { get; set; }

        /// <summary>
        /// Left abstract so each subclass can attach its own JsonPropertyName; if the response
        /// lacks the array, Items stays null.
        /// </summary>
        public abstract T[]? Items { get; set; }
    }

    public class SiteListResultDto : ResultDtoBase<SiteInfoDto>
    {
        [JsonPropertyName("sites")]
        public override SiteInfoDto[]? Items { get; set; }
    }

    public class VmInfoListResultDto : ResultDtoBase<VmInfoDto>
    {
        [JsonPropertyName("vms")]
        public override VmInfoDto[]? Items { get; set; }
    }
}
