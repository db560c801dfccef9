using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;

namespace Daldario.VIIS.Logging;

/// <summary>
/// Makes the root component logger over a logger factory. NLog is configured from the given
/// section (targets and rules); disposing the provider disposes the factory.
/// </summary>
public class LoggersProvider : ILoggersProvider, IDisposable
{
    private readonly ILoggerFactory _loggerFactory;

    public LoggersProvider(ILoggerFactory loggerFactory, IConfigurationSection nlogSection)
    {
        _loggerFactory = loggerFactory;
        NLog.LogManager.Configuration = new NLogLoggingConfiguration(nlogSection);
    }

    public IComponentLogger CreateDefaultLogger() =>
        new ComponentLogger(_loggerFactory, Assembly.GetEntryAssembly()?.GetName().Name ?? nameof(LoggersProvider));

    public void Dispose() => _loggerFactory.Dispose();
}
