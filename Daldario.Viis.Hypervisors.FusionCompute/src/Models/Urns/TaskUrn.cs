/*
 * Typed task URN that passes the "tasks" segment name to the base Urn and is converted from JSON
 * through UrnConverter.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    [JsonConverter(typeof(UrnConverter<TaskUrn, TaskUrnFactory>))]
    public class TaskUrn : Urn
    {
        public TaskUrn(string urn) : base(urn, "tasks")
        {
        }
    }
}
