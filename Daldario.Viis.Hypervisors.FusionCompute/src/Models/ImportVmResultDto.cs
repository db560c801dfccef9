/*
 * Result of a VM import: the new VM's URN and the task URN are inherited, and the server lease URN
 * is added here.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models
{
    public class ImportVmResultDto : AddObjectResultDto<VmUrn>
    {
        [JsonPropertyName("serverLeaseUrn")]
        public ServerLeaseUrn? ServerLeaseUrn { get; set; }
    }
}
