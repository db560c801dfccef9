/*
 * Gives each of the nine task states its DTO string through a single static mapper. Seven states
 * keep their own names, while the two stopping states share one string, so a DTO reader can see
 * that a task is stopping but not whether it will end Failed or Cancelled.
 */
using System.Collections.Generic;

using Common;
using Common.Attributes;

using Daldario.Viis.Tasks.Dto;
using Daldario.Viis.Tasks.Interfaces;

namespace Daldario.Viis.Tasks.Dto.Converters
{
    [EnumStringDtoMapping]
    internal static class DtoMappings
    {
        /// <summary>
        /// Several states share one string: both stopping states report as Stopping, so reading
        /// Stopping back returns both.
        /// </summary>
        internal static readonly ManyToOneEnumMapper<TaskState> DtoTaskStateMapper =
            new ManyToOneEnumMapper<TaskState>(new Dictionary<TaskState, string>
            {
                { TaskState.Created, "Created" },
                { TaskState.Queued, "Queued" },
                { TaskState.Starting, "Starting" },
                { TaskState.Running, "Running" },
                { TaskState.Completed, "Completed" },
                { TaskState.StoppingToFailed, "Stopping" },
                { TaskState.StoppingToCancelled, "Stopping" },
                { TaskState.Failed, "Failed" },
                { TaskState.Cancelled, "Cancelled" }
            });
    }
}
