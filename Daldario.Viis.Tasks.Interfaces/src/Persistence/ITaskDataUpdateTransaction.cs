namespace Daldario.Viis.Tasks.Interfaces.Persistence
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Makes changes to the task progress stored persistently.
    /// </summary>
    public interface ITaskDataUpdateTransaction
        : IDisposable
    {
        /// <summary>
        /// Sets task data.
        /// </summary>
        /// <param name="data">The task data.</param>
        void SetData(List<KeyValuePair<string, string>> data);
    }
}
