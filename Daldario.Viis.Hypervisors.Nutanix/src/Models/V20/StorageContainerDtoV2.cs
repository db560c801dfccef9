/*
 * Storage container record from the v2.0 API, wrapped by NutanixVirtualDisk, which takes the
 * container uuid as its Id and the unreserved free bytes as its FreeSpace.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class StorageContainerDtoV2
{
    [JsonPropertyName("storage_container_uuid")]
    public string StorageContainerUuid { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("cluster_uuid")]
    public string ClusterUuid { get; set; }

    [JsonPropertyName("is_nutanix_managed")]
    public bool? IsNutanixManaged { get; set; }

    [JsonPropertyName("usage_stats")]
    public UsageStatsDtoV2 UsageStats { get; set; }

    public class UsageStatsDtoV2
    {
        /// <summary>
        /// The JSON key contains a literal dot; it is matched as one property name, not as a nested
        /// path.
        /// </summary>
        [JsonPropertyName("storage.user_unreserved_free_bytes")]
        public long UserUnreservedFree { get; set; }
    }
}
