/*
 * Blocks until a task finishes, so synchronous code can call async APIs.
 */
using System.Threading.Tasks;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// GetResult rethrows the task's own exception instead of wrapping it in an
        /// AggregateException.
        /// </summary>
        public static T GetResult<T>(this Task<T> task) => task.ConfigureAwait(false).GetAwaiter().GetResult();
        public static void GetResult(this Task task) => task.ConfigureAwait(false).GetAwaiter().GetResult();
    }
}
