/*
 * Exception with no message or data of its own, identified only by its type.
 */
namespace Daldario.Viis.Hypervisors.Core.Exceptions
{
    using System;

    [Serializable]
    public class TaskJobException : Exception
    {
        public TaskJobException()
            : base()
        {
        }
    }
}
