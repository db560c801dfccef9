namespace Configuration.Model
{
    /// <summary>
    /// Interface for deployment configuration.
    /// </summary>
    public interface IDeploymentConfigDataProvider
    {
        /// <summary>
        /// Settings applied when an SVM is deployed from stored images.
        /// </summary>
        bool SvmDisableMemoryChecks { get; set; }

        string SvmImagesFolderPath { get; set; }
    }
}
