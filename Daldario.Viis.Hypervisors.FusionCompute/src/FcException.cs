/*
 * Turns an ErrorInfoDto into an exception whose message quotes both its error code and
 * description.
 */
using System;
using Daldario.Viis.Hypervisors.FusionCompute.Models;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    public class FcException : Exception
    {
        /// <summary>
        /// Holds ErrorCode unchanged, so it can be read without parsing Message.
        /// </summary>
        public string Code { get; }

        public FcException(ErrorInfoDto errorInfo)
            : base($"Error code: '{errorInfo.ErrorCode}', description: '{errorInfo.ErrorDescription}'.")
        {
            Code = errorInfo.ErrorCode;
        }
    }
}
