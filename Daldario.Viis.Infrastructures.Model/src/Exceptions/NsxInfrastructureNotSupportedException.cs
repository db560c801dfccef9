/*
 * Signals that an infrastructure type cannot be integrated with the given NSX Manager type, and
 * exposes both values as typed properties.
 */
using System;
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model.Exceptions
{
    public sealed class NsxInfrastructureNotSupportedException : Exception
    {
        public InfrastructureType InfrastructureType { get; }
        
        public Nsx.NsxType NsxType { get; }

        public NsxInfrastructureNotSupportedException(
            InfrastructureType infrastructureType, Nsx.NsxType nsxType)
            : base($"Infrastructure: '{infrastructureType}' does not support the integration with VMware NSX Manager type: '{nsxType}.")
        {
            InfrastructureType = infrastructureType;
            NsxType = nsxType;
            
            // Both values are also recorded as enum names in Data, for consumers that read only
            // the exception's dictionary.
            Data["infrastructureType"] = infrastructureType.ToString();
            Data["nsxType"] = nsxType.ToString();
        }
    }
}
