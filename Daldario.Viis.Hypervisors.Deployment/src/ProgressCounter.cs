using System;

namespace Daldario.Viis.Hypervisors.Deployment
{
    /// <summary>
    /// The class calculates percentage of completed tasks. At the beginning the progress is 0 (the announced number of tasks has not been done).
    /// <para>The next steps: <see cref="RegisterTaskCompletion"/>.</para>
    /// At the end the progress is 100% (the announced number of tasks has been done).
    /// </summary>
    public class ProgressCounter
    {
        private const int OneHundredPercent = 100;

        private readonly int _numberOfTasksToComplete;
        private readonly float _progressPerTask;
        private int _numberOfCompletedTasks;

        /// <summary>
        /// A count of zero or less is complete from the start, so progress is 100 at once and the
        /// first RegisterTaskCompletion call throws.
        /// </summary>
        public ProgressCounter(int numberOfTasksToComplete)
        {
            CurrentProgress =
                (numberOfTasksToComplete > 0)
                ? 0
                : OneHundredPercent;
            _numberOfTasksToComplete = numberOfTasksToComplete;
            _progressPerTask =
                (numberOfTasksToComplete > 0)
                ? OneHundredPercent / (float)numberOfTasksToComplete
                : float.PositiveInfinity;
        }

        public void RegisterTaskCompletion()
        {
            // Calling this more times than tasks were announced throws instead of going past 100.
            if (_numberOfCompletedTasks == _numberOfTasksToComplete)
            {
                throw new InvalidOperationException("All announced tasks are already done");
            }

            _numberOfCompletedTasks++;

            // The last task forces exactly 100, because truncation would leave 3 tasks at 99 (3 ×
            // 33.33).
            CurrentProgress =
                 (_numberOfCompletedTasks == _numberOfTasksToComplete)
                 ? OneHundredPercent
                 : (int)(_numberOfCompletedTasks * _progressPerTask);
        }

        public int CurrentProgress { get; private set; }
    }
}
