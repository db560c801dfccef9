/*
 * Raised when an SVM is locked by a running task. The infrastructure, SVM and task IDs go into the
 * message and into Data.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Exceptions;

public sealed class SvmLockedException : Exception
{
    public string InfrastructureId => Data["infrastructureId"]?.ToString();

    public string SvmId => Data["svmId"]?.ToString();

    public string TaskId => Data["taskId"]?.ToString();

    /// <summary>
    /// All three values are written to Data after the base constructor has formatted the message,
    /// so the message and properties agree.
    /// </summary>
    public SvmLockedException(string infrastructureId, string svmId, string taskId)
        : base($"The SVM with ID: {svmId} in infrastructure: {infrastructureId} is locked by task: {taskId}.")
    {
        Data["infrastructureId"] = infrastructureId;
        Data["svmId"] = svmId;
        Data["taskId"] = taskId;
    }
}
