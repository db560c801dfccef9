namespace Configuration.CertificateManager
{
    /// <summary>
    /// Provides configuration data for certificate manager.
    /// </summary>
    public interface ICertificateManagerConfigDataProvider
    {
        string Locale { get; }
        ILoggingSettingsProvider Logging { get; }
    }

    /// <summary>
    /// Separate from the Configuration.Model type of the same name; it holds one log path only.
    /// </summary>
    public interface ILoggingSettingsProvider
    {
        string LogPath { get; set; }
    }
}
