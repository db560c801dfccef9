/*
 * Extension methods that set up an IHostBuilder to run as a service and to log; each returns the
 * builder, so calls can be chained.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Web;

namespace ViisLaService.ProgramConfig.HostConfig
{
    public static class HostBuilderExtentions
    {
        /// <summary>
        /// Configure Service platform
        /// </summary>
        /// <returns>changed builder</returns>
        public static IHostBuilder ConfigureServicePlatform(this IHostBuilder hostBuilder)
        {
            // UseSystemd sets up systemd integration when the process runs under systemd.
            hostBuilder.UseSystemd();

            return hostBuilder;
        }

        public static IHostBuilder ConfigureLogging(this IHostBuilder hostBuilder)
        {
            // LoggerConfiguration applies the host configuration to logging first, then UseNLog
            // routes logging through NLog.
            return hostBuilder.ConfigureLogging((hostingContext, logging)
                => LoggerConfiguration.ConfigureLogger(logging, hostingContext.Configuration)).UseNLog();
        }
    }
}
