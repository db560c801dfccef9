/*
 * Holds the memory-check flag and the required SVM images folder path, which is stored as a full
 * path.
 */
namespace Configuration.Model
{
    public class DeploymentConfigDataProvider : IDeploymentConfigDataProvider
    {
        public bool SvmDisableMemoryChecks { get; set; }

        public string SvmImagesFolderPath { get; set; }
    }
}
