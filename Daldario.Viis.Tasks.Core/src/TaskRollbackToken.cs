/*
 * A token for rollback work that adds read access to the task instance's stored RollbackInfo.
 */
namespace Daldario.Viis.Tasks.Core
{
    using Daldario.Viis.Tasks.Interfaces;

    internal class TaskRollbackToken : TaskTokenBase, ITaskRollbackToken
    {
        public TaskRollbackToken(TaskInstance taskInstance) : base(taskInstance)
        {
        }

        public object RollbackInfo => TaskInstance.RollbackInfo;
    }
}
