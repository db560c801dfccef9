/*
 * Job that is started by calling Start, which returns a job.
 */
namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public interface IStartableJob : IJob
    {
        IJob Start();
    }
}
