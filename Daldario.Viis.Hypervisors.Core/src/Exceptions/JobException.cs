/*
 * Exception describing a failed job by a numeric error code and, optionally, the job itself.
 */
using System;
using Daldario.Viis.Hypervisors.Core.Jobs;

namespace Daldario.Viis.Hypervisors.Core.Exceptions
{
    public class JobException : ApplicationException
    {
        public JobException()
            : base()
        {
        }

        public JobException(int errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public JobException(IJob job, int errorCode, string message)
            : base(message)
        {
            this.Job = job;
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Stays null unless the three-argument constructor or the setter assigns it; ErrorCode
        /// likewise defaults to 0.
        /// </summary>
        public IJob? Job { get; set; }

        public int ErrorCode { get; set; }
    }
}
