/*
 * Wraps a Microsoft.Extensions.Logging logger behind IComponentLogger. Every level method funnels
 * into Write, which checks the level, adds the instance prefix and logs the finished text. Child
 * loggers share this logger's factory, use the type's name as their category and keep this logger
 * as their parent, so ParentComponentLogger walks back one level.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Daldario.VIIS.Logging;

/// <summary>
/// <see cref="IComponentLogger"/> over Microsoft.Extensions.Logging (NLog behind it). The
/// component name is the logger's category; an instance name prefixes each message and passes on
/// to child loggers that name none of their own.
/// </summary>
public class ComponentLogger : IComponentLogger
{
    /// <summary>
    /// Kept so that every child logger is created from the same factory as this one.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;

    private readonly ILogger _logger;

    /// <summary>
    /// When null, messages get no prefix.
    /// </summary>
    private readonly string? _instance;

    /// <summary>
    /// Null on a root logger, where ParentComponentLogger returns this instance instead.
    /// </summary>
    private readonly IComponentLogger? _parent;

    public ComponentLogger(ILoggerFactory loggerFactory, string componentName, string? instance = null,
        IComponentLogger? parent = null)
    {
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger(componentName);
        _instance = instance;
        _parent = parent;
    }

    /// <summary>
    /// A logger that writes nothing.
    /// </summary>
    public static IComponentLogger CreateEmptyLogger() => new ComponentLogger(NullLoggerFactory.Instance, string.Empty);

    public bool TraceEnabled => _logger.IsEnabled(LogLevel.Trace);

    public bool DebugEnabled => _logger.IsEnabled(LogLevel.Debug);

    public void Trace(string message) => Write(LogLevel.Trace, null, message);

    public void Trace(Exception exception, string message) => Write(LogLevel.Trace, exception, message);

    public void Debug(string message) => Write(LogLevel.Debug, null, message);

    public void Debug(Exception exception, string message) => Write(LogLevel.Debug, exception, message);

    public void Info(string message) => Write(LogLevel.Information, null, message);

    public void Info(Exception exception, string message) => Write(LogLevel.Information, exception, message);

    public void Warn(string message) => Write(LogLevel.Warning, null, message);

    public void Warn(Exception exception, string message) => Write(LogLevel.Warning, exception, message);

    /// <summary>
    /// The exception's Message becomes the text, so the call needs a non-null exception.
    /// </summary>
    public void Warn(Exception exception) => Write(LogLevel.Warning, exception, exception.Message);

    public void Error(string message) => Write(LogLevel.Error, null, message);

    public void Error(Exception exception, string message) => Write(LogLevel.Error, exception, message);

    public void Error(Exception exception) => Write(LogLevel.Error, exception, exception.Message);

    /// <summary>
    /// Hands this logger's instance name on, so a child of a logger named "node1" also writes
    /// "[node1]".
    /// </summary>
    public IComponentLogger CreateChildLogger(Type type) => CreateChildLogger(type, _instance);

    /// <summary>
    /// Type.FullName can be null, so Name is the category then; this logger becomes the child's
    /// parent.
    /// </summary>
    public IComponentLogger CreateChildLogger(Type type, string? instance) =>
        new ComponentLogger(_loggerFactory, type.FullName ?? type.Name, instance, this);

    public IComponentLogger CreateChildLogger<T>() => CreateChildLogger(typeof(T));

    public IComponentLogger CreateChildLogger<T>(string instance) => CreateChildLogger(typeof(T), instance);

    public IComponentLogger ParentComponentLogger() => _parent ?? this;

    private void Write(LogLevel level, Exception? exception, string message)
    {
        // Returning here for disabled levels skips building the prefixed string.
        if (!_logger.IsEnabled(level))
        {
            return;
        }

        // Instance "node1" and message "started" give "[node1] started". Only null skips the
        // prefix, so an empty instance still yields "[] started".
        var text = _instance == null ? message : $"[{_instance}] {message}";
        // The state is the finished text and the formatter returns it as it is, so no template
        // parsing touches it.
        _logger.Log(level, default, text, exception, (state, _) => state);
    }
}
