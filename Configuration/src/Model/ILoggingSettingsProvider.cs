namespace Configuration.Model
{
    /// <summary>
    /// Provides logging configuration data.
    /// </summary>
    public interface ILoggingSettingsProvider
    {
        /// <summary>
        /// The service and SVM management logs are configured with separate paths.
        /// </summary>
        string ServiceLogPath { get; set; }
        string SvmManagementLogPath { get; set; }
    }
}
