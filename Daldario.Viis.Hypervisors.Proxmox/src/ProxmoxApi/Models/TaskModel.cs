using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models
{
    /// <summary>
    ///     Result of a task query.
    /// </summary>
    public class TaskModel
    {
        /// <summary>
        ///     Final status of the task. It is only present when the task status is stopped.
        /// </summary>
        [JsonPropertyName("exitstatus")]
        public string ExitStatus { get; set; }

        /// <summary>
        ///     Current status of the task: running or stopped.
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; set; }
    }
}
