using System;

namespace Daldario.Viis.Hypervisors.ImageValidation.OvaValidation
{
    /// <summary>
    /// An OVA package that cannot be used, with the reason.
    /// </summary>
    public class OvaValidationException : Exception
    {
        public OvaValidationException(ValidationFailureType failureType)
            : base($"OVA package validation failed: {failureType}")
        {
            FailureType = failureType;
        }

        public ValidationFailureType FailureType { get; }
    }
}
