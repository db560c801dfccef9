/*
 * Signals that an infrastructure with the given address is already registered, and keeps the
 * address and the existing ID as strings in Data.
 */
using System;
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model.Exceptions
{
    public sealed class InfrastructureAlreadyExistsException : Exception
    {
        /// <summary>
        /// Reads the value back from Data, so an entry that a handler removed yields null instead
        /// of throwing.
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public string Address => Data["address"]?.ToString();

        [System.Diagnostics.Contracts.Pure]
        public string InfrastructureId => Data["infrastructureId"]?.ToString();

        public InfrastructureAlreadyExistsException(ServiceAddress address, InfrastructureId id)
            : base($"The infrastructure with address: '{address}' already exists. Existing infrastructure ID: '{id}'.")
        {
            Data["address"] = address.AsString;
            Data["infrastructureId"] = id.ToString();
        }
    }
}
