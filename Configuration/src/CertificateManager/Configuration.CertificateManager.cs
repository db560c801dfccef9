/*
 * Reads the certificate manager's settings once, in the constructor, through the shared config
 * base: a locale that falls back to "en", and a validated log path taken from the NLog file target
 * key. After both reads, it checks that all required keys were set.
 */
using Configuration.Model;

namespace Configuration.CertificateManager
{
    /// <summary>
    /// Provides configuration data for certificate manager.
    /// </summary>
    public class CertificateManagerConfigDataProvider : ConfigDataProviderBase, ICertificateManagerConfigDataProvider
    {
        public string Locale { get; private set; }
        public ILoggingSettingsProvider Logging { get; private set; }

        private readonly string _defaultLocale = "en";

        /// <summary>
        /// The base logger is a child of the caller's logger, tagged with this class's type.
        /// </summary>
        public CertificateManagerConfigDataProvider(IConfigReader configReader, Daldario.VIIS.Logging.IComponentLogger parentLogger)
            : base(configReader, parentLogger.CreateChildLogger(typeof(CertificateManagerConfigDataProvider)))
        {
            ReadAllParamsFromConfig();
            // This check runs only after every read has been attempted.
            ThrowIfNotAllNecessaryKeysAreSet();
        }

        private void ReadAllParamsFromConfig()
        {
            Locale = ReadParamFromConfig("Locale", _defaultLocale, false);

            // The LogPath read is passed true, while the Locale read passes false.
            Logging = new LoggingSettingsProvider()
            {
                LogPath = ReadAndValidatePathFromConfig("Logging:NLog:targets:file:fileName", true),
            };
        }
    }
    
    public class LoggingSettingsProvider : ILoggingSettingsProvider
    {
        public string LogPath { get; set; }
    }
}
