/*
 * Named unit of work that can be cancelled and exposes state, progress, a result and an exception.
 * WaitCompletion returns a job. JobState lists the states.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Jobs
{
    public interface IJob : INamedEntity
    {
        JobState State { get; }
        void Cancel();
        int Progress { get; }
        IJob WaitCompletion();
        object Result { get; }
        Exception Exception { get; }
    }
    
    public enum JobState
    {
        Unknown     = 0,
        Created     = 2,
        Starting    = 3,
        Running     = 4,
        Suspended   = 5,
        ShuttingDown= 6,
        /// <summary>
        /// An alias shares its base member's value, so Stopping equals ShuttingDown (6). Turning
        /// such a value into text can give either name.
        /// </summary>
        Stopping = ShuttingDown,
        Completed   = 7,
        Terminated  = 8,
        Canceled = Terminated,
        Killed      = 9,
        Exception   = 10,
        Service     = 11,
        Reserved    = 12,
        
        CompletedWithWarnings   = 13,

        // Names the callers use for the states above.
        New = Created,
        /// <summary>
        /// Queued and New both equal Created (2), so state alone cannot tell a queued job from a
        /// new one.
        /// </summary>
        Queued = Created,
        Finished = Completed,
        Success = Completed,
        /// <summary>
        /// Faulted and Failed both equal Exception (10), and Cancelled and Canceled both equal
        /// Terminated (8).
        /// </summary>
        Faulted = Exception,
        Failed = Exception,
        Cancelled = Terminated,
    }
}
