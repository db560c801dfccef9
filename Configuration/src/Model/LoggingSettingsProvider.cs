/*
 * Holds the two log file paths taken from the NLog target settings.
 */
namespace Configuration.Model
{
    public class LoggingSettingsProvider : ILoggingSettingsProvider
    {
        public string ServiceLogPath { get; set; }

        public string SvmManagementLogPath { get; set; }
    }
}
