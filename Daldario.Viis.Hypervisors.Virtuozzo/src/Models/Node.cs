using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents information about <see cref="NodeDto"/>.
    /// </summary>
    public class NodeResultDto : ResultDtoBase<NodeDto>
    {
        /// <summary>
        /// Gets or sets node.
        /// </summary>
        [JsonPropertyName("node_info")]
        public override NodeDto Result { get; set; } = null!;
    }

    /// <summary>
    /// Represents request to list <see cref="NodeDto"/> elements.
    /// </summary>
    public class NodeListResultDto : PaginatedListResultDtoBase<NodeDto>
    {
        /// <summary>
        /// Gets or sets paginator result.
        /// </summary>
        [JsonPropertyName("node_list")]
        public override PaginatorDto<NodeDto> Paginator { get; set; } = null!;
    }

    /// <summary>
    /// Represents node.
    /// </summary>
    public class NodeDto
    {
        /// <summary>
        /// Gets or sets current maintenance status of the node. Possible values: <code>NONE</code>, <code>EXIT_IN_PROGRESS</code>, <code>ENTER_IN_PROGRESS</code>, <code>IN_MAINTENANCE</code>.
        /// </summary>
        [JsonPropertyName("maintenance_status")]
        public string MaintenanceStatus { get; set; } = null!;

        /// <summary>
        /// Gets or sets the node name.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;

        /// <summary> 
        /// Gets or sets the node unique ID.
        /// </summary>
        [JsonPropertyName("node_id")]
        public int NodeId { get; set; }

        /// <summary>
        /// Gets or sets the cluster unique ID if a node is a part of some cluster. Otherwise, this parameter contains a value of <c>null</c>.
        /// </summary>
        [JsonPropertyName("cluster_id")]
        public int? ClusterId { get; set; }

        /// <summary>
        /// Gets or sets the Virtuozzo Hybrid Infrastructure product version.
        /// </summary>
        [JsonPropertyName("virt_product")]
        public string? VirtProduct { get; set; }

        /// <summary>
        /// Gets or sets the cluster unique ID hosting Virtuozzo Storage node.
        /// </summary>
        [JsonPropertyName("vstorage_cluster_id")]
        public int? VstorageClusterId { get; set; }

        /// <summary>
        /// Gets or sets the node IP address.
        /// </summary>
        [JsonPropertyName("ip_address")]
        public string IpAddress { get; set; } = null!;

        /// <summary>
        /// Gets or sets the current node status. Possible values are: <code>ON</code>, <code>OFF</code>, <code>POWERING_ON</code>, or <code>POWERING_OFF</code>. If a node's power status is unknown (the node was added by a cluster), this parameter contains value of <c>null</c>.
        /// </summary>
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        /// <summary>
        /// Gets or sets the node configuration additional parameters.
        /// </summary>
        [JsonPropertyName("metrics")]
        public IDictionary<string, JsonElement>? Metrics { get; set; }

    }
}
