/*
 * Finalizes a deployment token without letting errors escape: a null token is skipped, and any
 * exception from FinalizeDeployment is logged instead of thrown. The logger may be null, in which
 * case nothing is logged.
 */
using System;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Core.Extensions
{
    public static class DeploymentTokenExtensions
    {
        public static void FinalizeDeploymentSafe(this IDeploymentToken deploymentToken, IComponentLogger logger)
        {
            try
            {
                if (deploymentToken != null)
                {
                    logger?.Debug("Deployment finalization started");
                    deploymentToken.FinalizeDeployment();
                    logger?.Debug("Deployment finalization finished");
                }
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "Deployment finalization failed");
            }
        }
    }
}
