namespace Daldario.VIIS.Logging;

/// <summary>
/// Logger of one component (a type, optionally one named instance of it). Messages are written
/// literally: callers pass text that is already composed and may hold braces.
/// </summary>
public interface IComponentLogger
{
    bool TraceEnabled { get; }

    bool DebugEnabled { get; }

    void Trace(string message);

    void Trace(Exception exception, string message);

    void Debug(string message);

    void Debug(Exception exception, string message);

    void Info(string message);

    void Info(Exception exception, string message);

    void Warn(string message);

    void Warn(Exception exception, string message);

    void Warn(Exception exception);

    void Error(string message);

    void Error(Exception exception, string message);

    void Error(Exception exception);

    IComponentLogger CreateChildLogger(Type type);

    IComponentLogger CreateChildLogger(Type type, string instance);

    IComponentLogger CreateChildLogger<T>();

    IComponentLogger CreateChildLogger<T>(string instance);

    /// <summary>
    /// The logger this one was created from; a root logger returns itself.
    /// </summary>
    IComponentLogger ParentComponentLogger();
}
