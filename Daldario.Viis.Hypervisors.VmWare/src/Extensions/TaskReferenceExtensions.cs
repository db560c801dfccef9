/*
 * Wraps a vCenter task reference as an IJob; VmWareTask.Create queries the task's info once,
 * immediately.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using VimApi;

    using Core.Jobs;

    public static class TaskReferenceExtensions
    {
        public static IJob AsJob(this ManagedObjectReference taskReference, VCenterSession vCenterSession)
        {
            return VmWareTask.Create(vCenterSession, taskReference);
        }
    }
}
