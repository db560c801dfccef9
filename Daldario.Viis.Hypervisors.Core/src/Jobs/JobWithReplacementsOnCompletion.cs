/*
 * Decorates a job. Once the wrapped job reports completion, State and Exception come from the
 * supplied delegates instead of the job; before completion both pass through. Name gets a suffix,
 * and Cancel, Progress, Result and WaitCompletion forward to the wrapped job.
 */
using System;
using Daldario.Viis.Hypervisors.Core.Extensions;

namespace Daldario.Viis.Hypervisors.Core.Jobs;

public class JobWithReplacementsOnCompletion : IJob
{
    public JobWithReplacementsOnCompletion(
        IJob wrappedJob,
        Func<JobState> getReplacementForState,
        Func<Exception?> getReplacementForException)
    {
        _wrappedJob = wrappedJob;
        _getStateReplacement = getReplacementForState;
        _getExceptionReplacement = getReplacementForException;
        Name = _wrappedJob.Name + " (with replacements on completion)";
    }

    public string Name { get; }

    public JobState State
    {
        get
        {
            if (!_wrappedJob.IsCompleted())
            {
                return _wrappedJob.State;
            }

            // The delegate runs on every read after completion, so its answer can change between
            // reads.
            return _getStateReplacement();
        }
    }

    public void Cancel() => _wrappedJob.Cancel();

    public int Progress => _wrappedJob.Progress;

    public IJob WaitCompletion()
    {
        _wrappedJob.WaitCompletion();
        // Returns the wrapper rather than the wrapped job, so a chained State or Exception read
        // still sees the replacements.
        return this;
    }

    public object Result => _wrappedJob.Result;

    public Exception? Exception
    {
        get
        {
            if (_wrappedJob.IsCompleted() == false)
            {
                return _wrappedJob.Exception;
            }
            
            return _getExceptionReplacement();
        }
    }

    private readonly IJob _wrappedJob;
    private readonly Func<JobState> _getStateReplacement;
    private readonly Func<Exception?> _getExceptionReplacement;
}
