using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;

namespace ViisLaService.ProgramConfig;

public partial class LoggerConfiguration
{
    /// <summary>
    /// Routes Microsoft logging to NLog, with NLog's targets and rules read from the "Logging:NLog"
    /// section; NLog's rules decide what is written.
    /// </summary>
    public static void ConfigureLogger(ILoggingBuilder loggingBuilder, IConfiguration configuration)
    {
        loggingBuilder.ClearProviders();
        loggingBuilder.SetMinimumLevel(LogLevel.Trace);
        loggingBuilder.AddNLog(new NLogLoggingConfiguration(configuration.GetSection("Logging:NLog")));
    }
}
