/*
 * Signals that no NSX Manager connection exists for an infrastructure.
 */
using System;
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model.Exceptions
{
    public sealed class NsxConnectionNotFoundException : Exception
    {
        [System.Diagnostics.Contracts.Pure]
        public string InfrastructureId => Data["infrastructureId"]?.ToString();

        public NsxConnectionNotFoundException(InfrastructureId infrastructureId)
            : base($"The VMware NSX Manager connection for the infrastructure with ID: '{infrastructureId}' was not found.")
        {
            // Stores the InfrastructureId object itself; the property above turns it into its Guid
            // text through ToString.
            Data["infrastructureId"] = infrastructureId;
        }
    }
}
