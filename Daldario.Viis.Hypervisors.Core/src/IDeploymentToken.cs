/*
 * Groups deployment steps, rollback steps and deployment details with a call that finalizes the
 * deployment.
 */
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Core
{
    public interface IDeploymentToken
    {
        IEnumerable<IDeployStep> DeploymentSteps { get; }
        IEnumerable<IDeployStep> RollbackSteps { get; }
        void FinalizeDeployment();
        DeploymentDetails DeploymentDetails { get; }
    }
}
