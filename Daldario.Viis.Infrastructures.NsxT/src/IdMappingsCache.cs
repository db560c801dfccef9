/*
 * Keeps a thread-safe map from BIOS UUID to external id, so repeated lookups skip listing every
 * machine. Adding the same UUID again overwrites the earlier id.
 */
using System.Collections.Concurrent;

namespace Daldario.Viis.Infrastructures.NsxT;

public class IdMappingsCache : IIdMappingsCache
{
    private readonly ConcurrentDictionary<string, string> _cache = new();

    public void Add(string externalId, string biosUuid) { _cache[biosUuid] = externalId; }

    public string GetExternalIdByBiosUuid(string biosUuid)
    {
        if (!_cache.TryGetValue(biosUuid, out string externalId))
        {
            return null;
        }

        return externalId;
    }
}
