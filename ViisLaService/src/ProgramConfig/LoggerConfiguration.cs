/*
 * Creates a logger factory set up by ConfigureLogger from the given configuration, and pairs it
 * with the Logging:NLog section in a LoggersProvider that callers use for logging.
 */
using System;
using Daldario.VIIS.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ViisLaService.ProgramConfig;

public partial class LoggerConfiguration
{
    public static ILoggersProvider CreateLoggersProvider(IConfiguration configuration)
    {
        // LoggerFactory.Create runs the callback immediately, so ConfigureLogger's settings are
        // fixed in the returned factory.
        var loggerFactory = LoggerFactory.Create(loggingBuilder => ConfigureLogger(loggingBuilder, configuration));

        var loggingSection = configuration.GetSection("Logging:NLog")
                                 ?? throw new Exception("CreateLoggersProvider: Failed to get NLog section from configuration");
        return new LoggersProvider(loggerFactory, loggingSection);
    }
}
