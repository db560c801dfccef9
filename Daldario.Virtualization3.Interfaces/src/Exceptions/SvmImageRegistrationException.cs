/*
 * Exception for SVM image registration failures, keyed by an ErrorResponse.ErrorCode. Its first
 * three constructors all chain to the four-argument one, which alone sets the code and passes the
 * description and inner exception to Exception.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Exceptions
{
    public class SvmImageRegistrationException : Exception
    {
        /// <summary>
        /// Unlike the other exceptions here, the code sits in a public settable property rather
        /// than in Data, so a catcher can overwrite it.
        /// </summary>
        public ErrorResponse.ErrorCode RegistrationErrorCode { get; set; }

        /// <summary>
        /// The description defaults to string.Empty, not null, so Message is an empty string rather
        /// than the default Exception text.
        /// </summary>
        public SvmImageRegistrationException(ErrorResponse.ErrorCode registrationErrorCode)
            : this(registrationErrorCode, string.Empty, null)
        {
        }

        public SvmImageRegistrationException(ErrorResponse.ErrorCode registrationErrorCode, Exception e)
            : this(registrationErrorCode, string.Empty, e)
        {
        }

        public SvmImageRegistrationException(ErrorResponse.ErrorCode registrationErrorCode, string description)
            : this(registrationErrorCode, description, null)
        {
        }

        public SvmImageRegistrationException(ErrorResponse.ErrorCode registrationErrorCode, string description,
            Exception e) : base(description, e)
        {
            RegistrationErrorCode = registrationErrorCode;
        }
    }
}
