/*
 * Blocks on a task and rethrows its original exception rather than an AggregateException.
 */
using System.Threading.Tasks;

namespace Daldario.Virtualization.Virtuozzo.Extensions;
public static class TaskExtensions
{
    public static T GetResult<T>(this Task<T> task)
    {
        return task.GetAwaiter().GetResult();
    }
}
