using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the parameters for paralleling deployment (downloading, validating and installation images).
/// </summary>
public class ParallelDeploymentSettings : SimplexSettings
{
    /// <summary>
    /// The value is stored as given; zero or negative values are not rejected here.
    /// </summary>
    public ParallelDeploymentSettings(int concurrencyLevel)
    {
        ConcurrencyLevel = concurrencyLevel;
    }

    /// <summary>
    /// Specifies the maximum number of deployments to run in parallel.
    /// </summary>
    public int ConcurrencyLevel { get; }
}
