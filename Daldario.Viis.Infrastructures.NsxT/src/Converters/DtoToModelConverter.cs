/*
 * Converts NSX-T DTOs into model objects. Tags map field by field. A virtual machine's compute IDs
 * arrive as "key:value" strings and are parsed into a lookup, from which its location, instance
 * and BIOS UUIDs are read. A null DTO yields null.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Infrastructures.NsxT.Dto;
using Daldario.Viis.Infrastructures.NsxT.Model;

namespace Daldario.Viis.Infrastructures.NsxT.Converters;

public static class DtoToModelConverter
{
    public static Tag ToTag(TagDto dto)
    {
        if (dto == null)
        {
            return null;
        }

        return new Tag()
        {
            Scope = dto.Scope,
            TagName = dto.Tag,
        };
    }

    public static VirtualMachine ToVirtualMachine(VirtualMachineDto dto)
    {
        if (dto == null)
        {
            return null;
        }
        var computeIds = ParseComputeIds(dto.ComputeIds);
        // If "biosUuid" is absent, the BIOS UUID falls back to "uuid" and then to "hostLocalId".
        // It is null only when none of the three keys is present.
        var biosUuid = ValueOrNull(computeIds, "biosUuid") ?? ValueOrNull(computeIds, "uuid") ?? ValueOrNull(computeIds, "hostLocalId");

        return new VirtualMachine()
        {
            DisplayName = dto.DisplayName,
            ExternalId = dto.ExternalId,
            LocalIdOnHost = dto.LocalIdOnHost,
            Tags = dto.Tags?.Select(ToTag).ToList(),
            LocationId = ValueOrNull(computeIds, "locationId"),
            InstanceUuid = ValueOrNull(computeIds, "instanceUuid"),
            BiosUuid = biosUuid,
        };
    }

    private static Dictionary<string, string> ParseComputeIds(string[] computeIds)
    {
        var result = new Dictionary<string, string>();
        foreach (var computeId in computeIds)
        {
            var computeIdParts = computeId.Split(':');
            // Entries that do not split into exactly two parts, such as "a:b:c" or "abc", are
            // skipped. A repeated key keeps its last value, so ["uuid:x", "uuid:y"] yields y.
            if(computeIdParts.Length == 2)
            {
                result[computeIdParts[0]] = computeIdParts[1];
            }
        }

        return result;
    }

    private static string ValueOrNull(Dictionary<string, string> dict, string key)
    {
        if (!dict.ContainsKey(key))
        {
            return null;
        }

        return dict[key];
    }
}
