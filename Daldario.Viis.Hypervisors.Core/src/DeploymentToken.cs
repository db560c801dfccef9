/*
 * Bundles deployment and rollback step sequences with two callbacks supplied by the creator. The
 * sequences are stored as passed, so a lazy sequence is enumerated anew by each reader.
 */
using System;
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Core;

public class DeploymentToken : IDeploymentToken
{
    public DeploymentToken(
        IEnumerable<IDeployStep> deploymentSteps,
        IEnumerable<IDeployStep> rollbackSteps,
        Action finalizeDeployment,
        Func<DeploymentDetails> getDeploymentDetails)
    {
        DeploymentSteps = deploymentSteps;
        RollbackSteps = rollbackSteps;

        _finalizeDeployment = finalizeDeployment;
        _getDeploymentDetails = getDeploymentDetails;
    }

    public IEnumerable<IDeployStep> DeploymentSteps { get; }
    public IEnumerable<IDeployStep> RollbackSteps { get; }

    public void FinalizeDeployment()
    {
        _finalizeDeployment();
    }

    /// <summary>
    /// Runs the supplied factory on every read, so the details are recomputed rather than cached.
    /// </summary>
    public DeploymentDetails DeploymentDetails => _getDeploymentDetails();

    private readonly Action _finalizeDeployment;
    private readonly Func<DeploymentDetails> _getDeploymentDetails;
}
