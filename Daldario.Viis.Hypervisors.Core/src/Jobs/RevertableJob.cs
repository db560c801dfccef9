/*
 * Runs a job inside one TaskJob activity and rolls it back when it does not succeed. The activity
 * polls the job to copy progress and forward cancellation, runs a rollback job from the factory on
 * failure, always runs the finalization action, then throws if cancellation was requested. State,
 * Exception and waiting follow the activity; Progress and Result follow the executed job.
 */
using System;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core.Extensions;

namespace Daldario.Viis.Hypervisors.Core.Jobs;

public class RevertableJob : IStartableJob
{
    public static RevertableJob StartNew(
        IStartableJob jobToExecute,
        Func<IStartableJob> getRollbackJob,
        Action finalizationAction)
    {
        var revertableJob = new RevertableJob(jobToExecute, getRollbackJob, finalizationAction);
        revertableJob.Start();

        return revertableJob;
    }

    public RevertableJob(IStartableJob jobToExecute, Func<IStartableJob> getRollbackJob)
        : this(jobToExecute, getRollbackJob, Actions.DoNothing) { }

    public RevertableJob(IStartableJob jobToExecute, Func<IStartableJob> getRollbackJob, Action finalizationAction)
    {
        Name = jobToExecute.Name + " (revertable)";
        _jobToExecute = jobToExecute;
        _getRollbackJob = getRollbackJob;
        _revertableJobExecutionActivity = new TaskJob(
            "Revertable activity for " + jobToExecute.Name,
            (progressToken, cancellationToken) =>
        {
            try
            {
                // On each poll, at the UpdateProgressInterval passed to WaitCompletion, this
                // mirrors the inner progress and turns a cancellation request on the activity into
                // Cancel on the inner job.
                _jobToExecute.Start().WaitCompletion(
                    () =>
                    {
                        progressToken.Progress = _jobToExecute.Progress;
                        if (cancellationToken.IsCancellationRequested)
                        {
                            _jobToExecute.Cancel();
                        }
                    },
                    UpdateProgressInterval);

                // Any outcome the job does not report as success brings a rollback. The rollback
                // job is built only here, by the factory.
                if (!_jobToExecute.IsSucceeded())
                {
                    getRollbackJob().Start().WaitCompletion();
                }
            }
            finally
            {
                // Runs even when the job, its wait or the rollback throws.
                finalizationAction();
            }

            // Checked after rollback and finalization, so a cancelled run still rolls back and
            // finalizes before the activity ends by throwing.
            cancellationToken.PerformCancellationIfRequested();
        });
    }

    public string Name { get; }

    public JobState State => _revertableJobExecutionActivity.State;
    public void Cancel() => _revertableJobExecutionActivity.Cancel();

    public int Progress => _jobToExecute.Progress;

    public IJob WaitCompletion()
    {
        _revertableJobExecutionActivity.WaitCompletion();
        return this;
    }

    public object Result => JobToExecute.Result;

    public Exception? Exception => _revertableJobExecutionActivity.Exception;

    /// <summary>
    /// Returns whatever the activity's Start returns, not this wrapper.
    /// </summary>
    public IJob Start() => _revertableJobExecutionActivity.Start();

    public IJob JobToExecute => _jobToExecute;

    public Func<IJob> GetRollbackJob => _getRollbackJob;

    private const int UpdateProgressInterval = 1000;

    private readonly IStartableJob _jobToExecute;
    private readonly Func<IStartableJob> _getRollbackJob;
    private readonly IStartableJob _revertableJobExecutionActivity;
}
