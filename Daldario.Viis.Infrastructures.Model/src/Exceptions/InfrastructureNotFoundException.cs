/*
 * Signals that no infrastructure has the given ID, storing the ID string in Data and exposing it
 * through a property.
 */
using System;
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model.Exceptions
{
    public sealed class InfrastructureNotFoundException : Exception
    {
        [System.Diagnostics.Contracts.Pure]
        public string InfrastructureId => Data["infrastructureId"]?.ToString();

        /// <summary>
        /// Public, so other code can produce the same message text without constructing the
        /// exception.
        /// </summary>
        public static string GetMessage(string infrastructureId)
        {
            return $"The infrastructure with ID: {infrastructureId} was not found.";
        }

        public InfrastructureNotFoundException(string infrastructureId)
            : base(GetMessage(infrastructureId))
        {
            Data["infrastructureId"] = infrastructureId;
        }
    }
}
