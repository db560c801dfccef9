/*
 * Wraps a component logger for one object, prefixing each trace message with the object's name and
 * the current result of debugInfo.
 */
using System.Linq.Expressions;

namespace Daldario.VIIS.Logging;

/// <summary>
/// Trace messages of one object: each carries the object's name and its debug information.
/// </summary>
public class InstanceLogger
{
    private readonly IComponentLogger _logger;

    private readonly string _name;

    /// <summary>
    /// Called anew for every message, so the prefix shows the object's state at logging time.
    /// </summary>
    private readonly Func<string> _debugInfo;

    public InstanceLogger(IComponentLogger logger, string name, Func<string> debugInfo)
    {
        _logger = logger;
        _name = name;
        _debugInfo = debugInfo;
    }

    public void TraceMessageWithParameters(string message, params Expression<Func<object?>>[] parameterExpressions)
    {
        // Checked first, so debugInfo and the parameter expressions run only when trace is
        // enabled.
        if (_logger.TraceEnabled)
        {
            _logger.Trace($"{_name} {_debugInfo()}: {LoggerExtensions.FormatParameters(message, parameterExpressions)}");
        }
    }

    public void TraceMessage(string message, string callerName)
    {
        if (_logger.TraceEnabled)
        {
            // Joins the name and the caller with a dot: name "Disk" and caller "Open" give
            // "Disk.Open <info>: message".
            _logger.Trace($"{_name}.{callerName} {_debugInfo()}: {message}");
        }
    }
}
